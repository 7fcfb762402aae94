/*
 * Kinds of special tower item that ITowerItemValidator.GetItemType reports.
 */
namespace Jalbelio.Tower
{
	public enum SpecialTowerItemType
	{
		CollectionBox,
		BasementOldFloorNumber,
		CollectionFloorPainting
	}
}
