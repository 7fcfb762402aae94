/*
 * Lists the three positions a floor's stair can take.
 */
namespace Jalbelio.Tower
{
	public enum FloorStairPosition
	{
		A,
		B,
		C
	}
}
