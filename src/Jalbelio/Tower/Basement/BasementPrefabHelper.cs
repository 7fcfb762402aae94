/*
 * Attaches skin-dependent basement prefabs through the slot system. When the event skin is
 * TrickOrTreat, a costume variant replaces the default feature name. The optional callback then
 * receives the needed component from the attached object.
 */
using Jalbelio.Events;
using System;
using UnityEngine;

namespace Jalbelio.Tower.Basement {
    public static class BasementPrefabHelper {

        /// <summary>
        /// The slot name, parent and pooled flag are passed to AttachPrefab unchanged. Only the
        /// feature name depends on the skin.
        /// </summary>
        public static void AttachGeneratorPrefab(string slot, Action<BasementInventoryGeneratorMaker> callback = null, GameObject parent = null, bool pooledObject = false) {
            
            string feature = "Generator";

            if(BasementPlayerStorage.Instance.eventSkin == BasementPlayerStorage.EventSkin.TrickOrTreat) {
                feature = "TrickOrTreatCostume";
            }

            EventBus.Instance.Publish(new SlotChannel.AttachPrefab("BasementInventory", feature, slot, delegate (GameObject go) {
                // With no callback the prefab is still attached. With one, it gets GetComponent's
                // result, which is null if the prefab lacks the component.
                if (callback != null) {
                    callback(go.GetComponent<BasementInventoryGeneratorMaker>());
                }
            }, parent, pooledObject));
        }

        /// <summary>
        /// Same pattern under the "BasementUpgrade" feature group, with its own default and
        /// TrickOrTreat feature names.
        /// </summary>
        public static void AttachScrapsUpgradeTileButton(string slot, Action<BasementScrapsUpgradeTileButton> callback = null, GameObject parent = null, bool pooledObject = false) {

            string feature = "BasementScrapsUpgradeTileButton";

            if (BasementPlayerStorage.Instance.eventSkin == BasementPlayerStorage.EventSkin.TrickOrTreat) {
                feature = "TrickOrTreatCandyUpgradeTileButton";
            }

            EventBus.Instance.Publish(new SlotChannel.AttachPrefab("BasementUpgrade", feature, slot, delegate (GameObject go) {
                if (callback != null) {
                    callback(go.GetComponent<BasementScrapsUpgradeTileButton>());
                }
            }, parent, pooledObject));
        }
    }
}
