/*
 * Lists the colour entries of the tower palette.
 */
namespace Jalbelio.Tower
{
	public enum ColorPallete
	{
		Stair,
		BackLight,
		BackDark,
		BackBottom,
		C1,
		C2
	}
}
