namespace Jalbelio.Tower
{
	/// <summary>
	/// A special tower item that decides itself whether it may be placed on a floor.
	/// </summary>
	public interface ITowerItemValidator
	{
		bool IsValid(int floorNumber, string collectionSlug = null);
		SpecialTowerItemType GetItemType();
	}
}
