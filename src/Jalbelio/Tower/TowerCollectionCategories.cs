/*
 * The constants come in pairs: the long fragment first, then its short code. Every long fragment
 * ends with '_'. No long fragment occurs inside another long fragment, and no short code occurs
 * inside another short code. A new pair must keep both rules, so that neither kind of replacement
 * can match part of a different fragment. Every tiny house short code starts with "#th", and the
 * letters that follow tell the parts apart. For example "#thwt#" and "#thwto#" differ only before
 * the closing '#'.
 */
namespace Jalbelio.Tower
{
	/// <summary>
	/// Collectible item id fragments (NAME_KEY or lowercase) and the short forms (NAME or
	/// uppercase) that replace them in the ids stored in CIL. Every short form is a code between two
	/// '#', which no item id holds, so TowerItemStorage.GetShortId and GetLongId round-trip.
	/// </summary>
	public static class TowerCollectionCategories
	{
		public const string FLOOR_NUMBER_KEY = "floor_number_";
		public const string FLOOR_NUMBER = "#fn#";
		public const string LADDERS_KEY = "ladders_";
		public const string LADDERS = "#l#";
		public const string TOWER_BACKGROUND_KEY = "tower_background_";
		public const string TOWER_BACKGROUND = "#tb#";
		/// <summary>
		/// Here the lowercase constant holds the long fragment and BOXES holds the short code. The
		/// bistro pair follows the same pattern.
		/// </summary>
		public const string boxes = "boxes_";
		public const string BOXES = "#b#";
		public const string bistro = "bistro_";
		public const string BISTRO = "#bi#";
		public const string TINY_HOUSES_SMALL_BANNER_KEY = "tiny_houses_small_banner_";
		public const string TINY_HOUSES_SMALL_BANNER = "#thsb#";
		public const string TINY_HOUSES_BIG_BANNER_KEY = "tiny_houses_big_banner_";
		public const string TINY_HOUSES_BIG_BANNER = "#thbb#";
		public const string TINY_HOUSES_DOORS_KEY = "tiny_houses_doors_";
		/// <summary>
		/// Despite its _KEY_2 name, this constant holds the short code of the doors fragment, not a
		/// second long form.
		/// </summary>
		public const string TINY_HOUSES_DOORS_KEY_2 = "#thd#";
		public const string TINY_HOUSES_GARAGE_KEY = "tiny_houses_garage_";
		public const string TINY_HOUSES_GARAGE = "#thg#";
		public const string TINY_HOUSES_HORN_KEY = "tiny_houses_horn_";
		public const string TINY_HOUSES_HORN = "#thh#";
		public const string TINY_HOUSES_LARGE_WINDOWS_KEY = "tiny_houses_large_windows_";
		public const string TINY_HOUSES_LARGE_WINDOWS = "#thlw#";
		public const string TINY_HOUSES_MEDIUM_WINDOWS_KEY = "tiny_houses_medium_windows_";
		public const string TINY_HOUSES_MEDIUM_WINDOWS = "#thmw#";
		public const string TINY_HOUSES_ROOF_SQUARE_KEY = "tiny_houses_roof_square_";
		public const string TINY_HOUSES_ROOF_SQUARE = "#thrs#";
		public const string TINY_HOUSES_ROOF_TRIANGLE_KEY = "tiny_houses_roof_triangle_";
		public const string TINY_HOUSES_ROOF_TRIANGLE = "#thrt#";
		public const string TINY_HOUSES_ROOF_WINDOWS_KEY = "tiny_houses_roof_windows_";
		public const string TINY_HOUSES_ROOF_WINDOWS = "#thrw#";
		public const string TINY_HOUSES_SLIM_WINDOWS_KEY = "tiny_houses_slim_windows_";
		public const string TINY_HOUSES_SLIM_WINDOWS = "#thsw#";
		public const string TINY_HOUSES_SMALL_ROOF_KEY = "tiny_houses_small_roof_";
		public const string TINY_HOUSES_SMALL_ROOF = "#thsr#";
		public const string TINY_HOUSES_WALLS_SQUARE_KEY = "tiny_houses_walls_square_";
		public const string TINY_HOUSES_WALLS_SQUARE = "#thws#";
		public const string TINY_HOUSES_WALLS_TRIANGLE_KEY = "tiny_houses_walls_triangle_";
		public const string TINY_HOUSES_WALLS_TRIANGLE = "#thwt#";
		public const string TINY_HOUSES_WINDOW_TOPS_KEY = "tiny_houses_window_tops_";
		public const string TINY_HOUSES_WINDOW_TOPS = "#thwto#";
		public const string KIDS_KEY = "kids_";
		public const string KIDS = "#k#";
		public const string FLOATERS_KEY = "floaters_";
		public const string FLOATERS = "#f#";
		/// <summary>
		/// In the medium, small and tall deco pairs, the lowercase constants hold the long
		/// fragments and the uppercase ones hold the short codes.
		/// </summary>
		public const string medium_deco = "medium_deco_";
		public const string MEDIUM_DECO = "#md#";
		public const string small_deco = "small_deco_";
		public const string SMALL_DECO = "#sd#";
		public const string tall_deco = "tall_deco_";
		public const string TALL_DECO = "#td#";
		public const string TINY_HOUSES_BACKYARD_ITEMS_KEY = "tiny_houses_backyard_items_";
		public const string TINY_HOUSES_BACKYARD_ITEMS = "#thbi#";
		public const string TINY_HOUSES_BACKYARD_TREES_KEY = "tiny_houses_backyard_trees_";
		public const string TINY_HOUSES_BACKYARD_TREES = "#thbt#";
	}
}
