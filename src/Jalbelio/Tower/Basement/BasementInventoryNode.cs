/*
 * Navigation node that opens the basement inventory modal. It refuses to open while basement
 * storage reports it is not active. It also declares the Tile skin element as a pooled resource
 * for this feature.
 */
using Jalbelio.TelvoZo;
using Jalbelio.Navigation;
using System.Collections.Generic;
using UnityEngine;

namespace Jalbelio.Tower.Basement {
    public class BasementInventoryNode : Node {

        private BasementPlayerStorage basementStorage;

        /// <summary>
        /// Caches the storage singleton once, when the node is constructed.
        /// </summary>
        public BasementInventoryNode() {
            basementStorage = BasementPlayerStorage.Instance;
        }

        /// <summary>
        /// The args value is ignored. Validity depends only on IsActive.
        /// </summary>
        public override bool IsValid(System.Object args) {
            if (!basementStorage.IsActive()) {
                return false;
            }

            return true;
        }

        public override void Attach(MHScreen screen, System.Object args) {
            // The "Modal" resource is looked up under the feature slug returned by GetFeatureSlug.
            AttachModalWithCallback(GetResourceSlug("Modal"), screen);
        }

        public override void Deattach(MHScreen screen, System.Object args) {
        }

        public override string GetFeatureSlug() {
            return "BasementInventory";
        }

        public override NodeResources GetResourcePaths() {
            // Only the Tile element is listed. It is pooled, with the arguments 6 and true passed
            // as they stand.
            List<ResourceOptions> options = new List<ResourceOptions> {
                new ResourceOptions(new FeatureSkinElementSlugs("BasementInventory", "Tile"), ResourceType.Pooled, 6, true)
            };

            return new NodeResources(options);
        }
    }
}
