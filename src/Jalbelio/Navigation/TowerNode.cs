/*
 * Acts as the navigation node for the tower feature. Attaching opens the tower modal and
 * subscribes to the tower curtain end-game animation event. Detaching drops every listener this
 * node registered. GetResourcePaths tells the navigation layer which prefabs to pool for the
 * modal. The animation handler closes the node's screen when that animation ends on a lost round
 * or with isHOFReset set, so Attach must run before that close can happen.
 */
using System.Collections.Generic;
using UnityEngine;
using Jalbelio.Analytics;
using Jalbelio.Events;
using Jalbelio.Navigation;
using static Jalbelio.Navigation.Manager;
using NavigationChannel = Jalbelio.Navigation.NavigationChannel;
using Jalbelio.BoardV2;
using AlraVex;
using Jalbelio.Tower;
using Jalbelio.TelvoZo;

namespace Jalbelio.Navigation
{
    public class TowerNode : Node
    {
        public TowerNode()
        {
        }

        /// <summary>
        /// Accepts any args, so navigation to this node is never refused.
        /// </summary>
        public override bool IsValid(System.Object args)
        {
            return true;
        }

        public override void Attach(MHScreen screen, System.Object args)
        {
            AttachModalWithCallback(GetResourceSlug("TowerModal"), screen);
            // Subscribed with this node as owner, so the single RemoveAllListeners call in
            // Deattach unsubscribes it.
            EventBus.Instance.AddListener<TowerChannel.TowerCourtainEndGameAnimationFinished>(this, AtTheTowerAnimationFinished);
        }

        public override void Deattach(MHScreen screen, System.Object args)
        {
            EventBus.Instance.RemoveAllListeners(this);
        }

        /// <summary>
        /// Returns the same slug that Attach uses to resolve the modal resource.
        /// </summary>
        public override string GetFeatureSlug()
        {
            return "TowerModal";
        }

        private void AtTournamentFinished(TournamentChannel.TournamentEnded e)
        {
        }

        /// <summary>
        /// Wins without isHOFReset leave the tower open; only a lose result or a reset publishes
        /// Close for screen.
        /// </summary>
        private void AtTheTowerAnimationFinished(TowerChannel.TowerCourtainEndGameAnimationFinished e)
        {
            //Close tower if this was a round end
            if(e.gameResult.IsAnyLose() || e.isHOFReset) {
                eventBus.Publish<NavigationChannel.Close>(
                new NavigationChannel.Close(screen)
                );
            }
        }

        /// <summary>
        /// Builds the pool list in a fixed order: two fixed tower UI elements, then every prefab
        /// found in four build-time tower data sets. The third argument of each ResourceOptions is
        /// the pool count, e.g. 60 item containers and 4 popups.
        /// </summary>
        public override NodeResources GetResourcePaths()
        {
            var resources = new List<ResourceOptions>();

            resources.Add(new ResourceOptions(GetResourceSlug("ItemContainer"),
                            ResourceType.Pooled, 60, false));
            resources.Add(new ResourceOptions(GetResourceSlug("ItemPopup"),
                            ResourceType.Pooled, 4, false));

            var towerLayouts = TowerResources.GetTowerDataFromBuild<GameObject>("TowerLayouts");
            foreach (GameObject towerGo in towerLayouts)
            {
                resources.Add(new ResourceOptions(new FeatureSkinElementSlugs(towerGo),
                ResourceType.Pooled, 1, false));
            }

            var towerAnimationsLayouts = TowerResources.GetTowerDataFromBuild<GameObject>("TowerUnlockingAnimations");
            foreach (GameObject animGO in towerAnimationsLayouts)
            {
                resources.Add(new ResourceOptions(new FeatureSkinElementSlugs(animGO),
                ResourceType.Pooled, 1, false));
            }

            //towerItemPrefabs
            var itemCollectionKeepers = TowerResources.GetTowerDataFromBuild<TowerCollectionKeeper>("TowerItemCollections");
            foreach (TowerCollectionKeeper collectionKeeper in itemCollectionKeepers)
            {
                // Each collection keeper maps a slot to a list of prefabs. Every prefab in every
                // slot gets its own pooled entry of size 1, so a prefab listed under two slots is
                // added twice.
                foreach (Container containerKey in collectionKeeper.cachePrefabBySlot.Keys)
                {
                    foreach (GameObject prefab in collectionKeeper.cachePrefabBySlot[containerKey])
                    {
                        resources.Add(new ResourceOptions(new FeatureSkinElementSlugs(prefab), ResourceType.Pooled, 1, false));
                    }
                }
            }

            //towerArchitecturePrefabs
            var towerArchitecturePrefabs = TowerResources.GetTowerDataFromBuild<TowerCollectionKeeper>("TowerArchitectureCollections");
            foreach (TowerCollectionKeeper collectionKeeper in towerArchitecturePrefabs)
            {
                foreach (Container containerKey in collectionKeeper.cachePrefabBySlot.Keys)
                {
                    foreach (GameObject prefab in collectionKeeper.cachePrefabBySlot[containerKey])
                    {
                        // Architecture prefabs are pooled 4 each, unlike item prefabs at 1.
                        resources.Add(new ResourceOptions(new FeatureSkinElementSlugs(prefab), ResourceType.Pooled,
                        4, false));
                    }
                }
            }

            var towerBoxesPrefabs = TowerResources.GetTowerDataFromBuild<TowerCollectionKeeper>("TowerBoxesCollections");
            foreach(var cK in towerBoxesPrefabs) {
                foreach(var k in cK.cachePrefabBySlot.Keys) {
                    foreach(var p in cK.cachePrefabBySlot[k]) {
                        // Box prefabs get the largest per-prefab pool, 18 each.
                        resources.Add(new ResourceOptions(new FeatureSkinElementSlugs(p), ResourceType.Pooled, 18, false));
                    }
                }
            }

            return new NodeResources(resources);
        }
    }
}
