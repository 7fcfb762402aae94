/*
 * Popup page for the lamp. It shows the maximum power, then either a fixed second paragraph or the
 * cap message when no upgrade is possible.
 */
using System.Collections.Generic;

namespace Jalbelio.Tower.Basement {
    public class BasementInventoryPopupPageLamp : BasementInventoryPopupPage {

        private const string maxTextKey = "INVENTORY_LAMP_1";
        private const string text2Key = "INVENTORY_LAMP_2";

        public override void UpdateUI() {
            GetStorage();
            Dictionary<string, string> format;

            // Placeholders for the first paragraph, shared by both branches.
            format = new Dictionary<string, string> {
                { "max_power_number", basementstorage.maxHealthPoints.ToString() },
                { "power_icon", powerSymbol.ToString() }
            };
            
            if (CanUpgrade()) {
                text.text = Language.Get(maxTextKey, format) + paragraphSeparator + Language.Get(text2Key);
            } else {
                int floorCap = BasementPlayerStorage.Instance.upgradeManager.GetFloorCap(BasementPlayerStorage.InventoryItem.Lamp);
                Dictionary<string, string> format2 = new Dictionary<string, string>();
                // Cap example: a floor cap of 6 fills "number" with "-6", and "power_value" shows
                // maxHealthPoints.
                format2.Add("number", "-" + floorCap.ToString());
                format2.Add("item_name", Language.Get("LAMP"));
                format2.Add("power_value", basementstorage.maxHealthPoints.ToString());
                format2.Add("power_icon", powerSymbol.ToString());

                text.text = Language.Get(maxTextKey, format) + paragraphSeparator + Language.Get(capTextKey, format2);
            }
        }

        public override BasementPlayerStorage.InventoryItem GetItemType() {
            return BasementPlayerStorage.InventoryItem.Lamp;
        }
    }
}
