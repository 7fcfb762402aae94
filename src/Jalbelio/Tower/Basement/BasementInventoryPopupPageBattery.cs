/*
 * Popup page for the battery. It joins a description chosen by the current round, a
 * next-battery-floor line and an upgrade or cap line.
 */
using Jalbelio.BoardV2;
using System.Collections.Generic;
using UnityEngine;

namespace Jalbelio.Tower.Basement {
    public class BasementInventoryPopupPageBattery : BasementInventoryPopupPage {

        private const string floorsText1Key = "INVENTORY_BATTERY_1";
        private const string floorsText2Key = "INVENTORY_BATTERY_2";
        private const string floorsText4Key = "INVENTORY_BATTERY_4";

        /// <summary>
        /// The cap or upgrade text is built first because each round branch appends it last.
        /// </summary>
        public override void UpdateUI() {
            GetStorage();

            int round = basementstorage.round;

            Dictionary<string, string> format = new Dictionary<string, string>();
            string batteryInfoCap = string.Empty;
            // When an upgrade is possible, the closing paragraph names the generator. Otherwise it
            // shows the cap message.
            if (CanUpgrade()) {
                format.Add("generator_name", BasementLocalizations.GetGeneratorName());
                batteryInfoCap = Language.Get(floorsText4Key, format);
                // The same dictionary is reused, so it is cleared between messages to avoid
                // duplicate keys in Add.
                format.Clear();
            } else {
                int floorCap = BasementPlayerStorage.Instance.upgradeManager.GetFloorCap(BasementPlayerStorage.InventoryItem.Battery);
                // The floor cap is prefixed with a minus sign. A cap of 12 fills "number" with
                // "-12".
                format.Add("number", "-" + floorCap.ToString());
                format.Add("item_name", Language.Get("BATTERY"));
                format.Add("power_value", basementstorage.healthPointsFromItem.ToString());
                format.Add("power_icon", powerSymbol.ToString());
                batteryInfoCap = Language.Get(capTextKey, format);
                format.Clear();
            }

            // Rounds 3 and 4 use the first text. Rounds 5 to 17 use the second text with the
            // battery type count for the round. Above 17 the second text is used without the
            // next-floor paragraph. Example: round 10 takes the middle branch, giving three
            // paragraphs.
            if(round < 3) {
                // Showing this page below round 3 is treated as an error.
                throw new UnityException("Do not show battery popup before floor 3");
            } else if(round <= 4) {
                format.Add("battery_power_number", basementstorage.healthPointsFromItem.ToString());
                format.Add("power_icon", powerSymbol.ToString());
                string text1 = Language.Get(floorsText1Key, format);
                format.Clear();

                string text2 = BasementLocalizations.GetNextBatteryFloor(basementstorage.GetFloorForAditionalBattery());

                text.text = text1 + paragraphSeparator + text2 + paragraphSeparator + batteryInfoCap;
            } else if (round <= 17) {
                format.Add("number", basementstorage.GetNumberOfTypesForRound(LightCard.LightType.Battery).ToString());
                format.Add("battery_power_number", basementstorage.healthPointsFromItem.ToString());
                format.Add("power_icon", powerSymbol.ToString());
                string text1 = Language.Get(floorsText2Key, format);
                format.Clear();

                string text2 = BasementLocalizations.GetNextBatteryFloor(basementstorage.GetFloorForAditionalBattery());

                text.text = text1 + paragraphSeparator + text2 + paragraphSeparator + batteryInfoCap;
            } else  {
                format.Add("number", basementstorage.GetNumberOfTypesForRound(LightCard.LightType.Battery).ToString());
                format.Add("battery_power_number", basementstorage.healthPointsFromItem.ToString());
                format.Add("power_icon", powerSymbol.ToString());
                // Two paragraphs only: the description and the cap or upgrade line.
                text.text = Language.Get(floorsText2Key, format) + paragraphSeparator + batteryInfoCap;
            }
        }

        public override BasementPlayerStorage.InventoryItem GetItemType() {
            return BasementPlayerStorage.InventoryItem.Battery;
        }
    }
}
