/*
 * Lists the tower kinds; with no set values they number 0, 1 and 2.
 */
namespace Jalbelio.Tower
{
	public enum TowerType
	{
		Default,
		Basement,
		TrickOrTreat
	}
}
