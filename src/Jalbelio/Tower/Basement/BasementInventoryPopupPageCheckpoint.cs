/*
 * Popup page for the checkpoint. It joins the checkpoint floor info with two fixed reward
 * paragraphs.
 */
using UnityEngine;

namespace Jalbelio.Tower.Basement {
    public class BasementInventoryPopupPageCheckpoint : BasementInventoryPopupPage {

        public override void UpdateUI() {
            GetStorage();

            // The floor passed in is the one GetNewFloorAfterLoss reports. The tile's Checkpoint
            // description shows the same value.
            string text1 = BasementLocalizations.GetInventoryCheckpointInfo(basementstorage.GetNewFloorAfterLoss());
            string text2 = BasementLocalizations.GetBasementRewardPage2Text1();
            string text3 = BasementLocalizations.GetBasementRewardPage2Text2();

            text.text = text1 + paragraphSeparator + text2 + paragraphSeparator + text3;
        }

        public override BasementPlayerStorage.InventoryItem GetItemType() {
            return BasementPlayerStorage.InventoryItem.Checkpoint;
        }
    }
}
