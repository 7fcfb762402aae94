/*
 * Popup page for the charger. It shows the regeneration amount, then either an upgrade hint naming
 * the generator or the cap message.
 */
using System.Collections.Generic;

namespace Jalbelio.Tower.Basement {
    public class BasementInventoryPopupPageCharger : BasementInventoryPopupPage {

        private const string chargerTextKey = "INVENTORY_CHARGER_1";
        private const string chargerTextKey2 = "INVENTORY_CHARGER_2";

        public override void UpdateUI() {
            GetStorage();
            Dictionary<string, string> format;

            // First paragraph, used in both branches, built from healthPointRegeneration and the
            // power symbol.
            format = new Dictionary<string, string> {
                { "charger_power", basementstorage.healthPointRegeneration.ToString() },
                { "power_icon", powerSymbol.ToString() }
            };

            // A separate dictionary holds the second paragraph's placeholders, so the keys of the
            // two messages never mix.
            if (CanUpgrade()) {
                Dictionary<string, string> format2 = new Dictionary<string, string>();
                format2.Add("generator_name", BasementLocalizations.GetGeneratorName());

                text.text = Language.Get(chargerTextKey, format) + paragraphSeparator + Language.Get(chargerTextKey2, format2);
            } else {
                int floorCap = BasementPlayerStorage.Instance.upgradeManager.GetFloorCap(BasementPlayerStorage.InventoryItem.Charger);
                Dictionary<string, string> format2 = new Dictionary<string, string>();
                // Cap example: a floor cap of 8 fills "number" with "-8".
                format2.Add("number", "-" + floorCap.ToString());
                format2.Add("item_name", Language.Get("CHARGER"));
                format2.Add("power_value", basementstorage.healthPointRegeneration.ToString());
                format2.Add("power_icon", powerSymbol.ToString());

                text.text = Language.Get(chargerTextKey, format) + paragraphSeparator + Language.Get(capTextKey, format2);
            }
        }

        public override BasementPlayerStorage.InventoryItem GetItemType() {
            return BasementPlayerStorage.InventoryItem.Charger;
        }
    }
}
