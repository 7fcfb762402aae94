namespace Jalbelio.Tower
{
	/// <summary>
	/// The slots of a tower floor layout. The lowercase name is the slot label in the floor prefabs.
	/// </summary>
	public enum Container
	{
		A1, A2, A3, A4, A5, A6, A7, A8, A9,
		B1, B2, B3, B4, B5, B6,
		C, C1, C2, C3, C4,
		D1,
		X,
		Ladder, LadderBack,
		Wallpaper, Walls, WLeft, WRight,
		tt_small_deco,
		tt_medium_deco,
		tt_tall_deco,
		tt_kid,
		tt_small_banner,
		tt_floater,
		tt_big_banner,
		tt_house_doors,
		tt_house_garage,
		tt_house_large_windows,
		tt_house_medium_windows,
		tt_house_slim_windows,
		tt_house_roof_windows,
		tt_house_windows_tops,
		tt_house_small_roof,
		tt_house_horn,
		tt_house_walls_square,
		tt_house_walls_triangle,
		tt_house_roof_square,
		tt_house_roof_triangle,
		tt_house_nr_left,
		tt_house_nr_right,
		tt_backyard_tree,
		tt_backyard_item
	}
}
