using System.Collections.Generic;

namespace Jalbelio.Tower.Basement
{
    /// <summary>
    /// How the basement items are upgraded after a lost round: with generator parts or with scraps.
    /// </summary>
    public interface IBasementUpgrade
    {
        bool CanUpgradeAndHasEnoughCurrency(BasementPlayerStorage.InventoryItem item);
        bool CanUpgradeAndHasEnoughCurrency(List<BasementPlayerStorage.InventoryItem> items);
        int GetUpgradeValueForGeneratorParts(BasementPlayerStorage.InventoryItem item);
        int GetFloorCap(BasementPlayerStorage.InventoryItem item);
        bool CanUpgrade(BasementPlayerStorage.InventoryItem item, int floor);
        int GetRequiredCurrency(BasementPlayerStorage.InventoryItem item);
    }
}
