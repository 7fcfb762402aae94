/*
 * Navigation node for the item popup. IsValid requires and caches an InventoryItemDetails
 * argument, and CustomModalSetup later passes that cached item to the popup modal. IsValid must
 * therefore run before setup for the same item.
 */
using Jalbelio.Navigation;
using UnityEngine;

namespace Jalbelio.Tower.Basement {
    public class BasementInventoryPopupNode : Node {

        /// <summary>
        /// Set only by IsValid. It keeps the last item validated.
        /// </summary>
        private BasementInventoryModal.InventoryItemDetails myItem;

        public override bool IsValid(System.Object args) {
            // A missing argument throws instead of returning false. A bad request fails loudly
            // rather than being skipped.
            if (args == null) {
                throw new UnityException("BasementInventoryPopupNode missing BasementInventoryModal.InventoryItemDetails arg!");
            }

            // The as cast gives null for any other type. The second message names the type that
            // actually arrived.
            myItem = args as BasementInventoryModal.InventoryItemDetails;
            if(myItem == null) {
                throw new UnityException("BasementInventoryPopupNode missing BasementInventoryModal.InventoryItemDetails arg! Current type " + args.GetType().Name);
            }

            return true;
        }

        public override void Attach(MHScreen screen, System.Object args) {
            AttachModalWithCallback(GetResourceSlug("Popup"), screen);
        }

        protected override void CustomModalSetup(GameObject go) {
            // The modal's GameObject must carry a BasementInventoryPopupModal component.
            go.GetComponent<BasementInventoryPopupModal>().SetInventoryItem(myItem);
        }

        public override void Deattach(MHScreen screen, System.Object args) {
        }

        public override string GetFeatureSlug() {
            return "BasementInventory";
        }
    }
}
