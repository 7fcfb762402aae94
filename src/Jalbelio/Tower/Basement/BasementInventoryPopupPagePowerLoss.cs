/*
 * Popup page for power loss, made of two fixed localized paragraphs.
 */
namespace Jalbelio.Tower.Basement {
    public class BasementInventoryPopupPagePowerLoss : BasementInventoryPopupPage {
        private const string text1Key = "INVENTORY_POWER_LOSS_1";
        private const string text2Key = "INVENTORY_POWER_LOSS_2";

        public override void UpdateUI() {
            // Reads no storage, so it skips GetStorage.
            text.text = Language.Get(text1Key) + paragraphSeparator + Language.Get(text2Key);
        }

        public override BasementPlayerStorage.InventoryItem GetItemType() {
            return BasementPlayerStorage.InventoryItem.PowerLoss;
        }
    }
}
