/*
 * Decides which item collections, architecture collections, floor layouts and stair positions the
 * tower may use, by putting Basement, TrickOrTreat and Xpromo event rules on top of the default
 * tower manager, and runs pooled unlock animations for each container.
 * TowerManagerOfficeHOFAndEvents gets the tower type from debug flags or from the basement storage
 * skin. Each override checks currentTowerType or IsXpromoEventActive first and falls back to the
 * base class only when no event rule applies. Xpromo is not a tower type: it is detected through
 * the dashboard events manager, which arrives over the event bus after construction, so no Xpromo
 * rule applies before then. TowerResources collects resources from a feature in the build, and
 * TowerUnlockingAnimationsManager indexes them by container; AddAnimation must come before
 * StartAnimation for the same container.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Jalbelio.DashboardEvents;
using Jalbelio.TelvoZo;
using Jalbelio.Tower;
using UnityEngine;
using Jalbelio;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Tower.Basement;

namespace Jalbelio.Tower {

    /*
    __________________
    TowerManagerOfficeHOFAndEvents

    - Do not Add any new, event dependent, functionality here.
    - Copy this class and create a new, event specific, class if your changes do not apply to this HOF in any way.

    - This is a layer on top of TowerManagerOfficeHOF.
    - This class overrides decisions based on TowerType.
    - This supports an Xpromo event on the tower layer.
    */
    
    public class TowerManagerOfficeHOFAndEvents : TowerManagerOfficeHOF
    {

        /// <summary>
        /// Debug switches shared by every instance, because they are static. While
        /// overrideTowerType is set, GetTowerType, IsXpromoEventActive and IsXpromoLayoutValid read
        /// only these flags and ignore storage and event state.
        /// </summary>
        public static bool overrideTowerType = false;
        public static bool isDebugBasement = false;
        public static bool isDebugXpromo = false;
        public static bool isDebugTrickOrTreat = false;

        /// <summary>
        /// Read by GetTowerType; when it is null or inactive the tower falls back to
        /// TowerType.Default.
        /// </summary>
        BasementPlayerStorage basementStorage = null;
        /// <summary>
        /// Stays null until the provider message arrives on the event bus, so every Xpromo check
        /// must tolerate a missing manager.
        /// </summary>
        Jalbelio.DashboardEvents.DashboardEventsManager eventsManager;

        public TowerManagerOfficeHOFAndEvents() : base()
        {
            // The static override is forced off in non-debug builds, which resets it for all
            // instances, not just this one.
            if (!Debug.isDebugBuild)
            {
                overrideTowerType = false;
            }

            // This is a virtual call made from the constructor, so a subclass override runs before
            // that subclass's own constructor body has executed.
            basementStorage = GetBasementStorage();

            // The events manager is delivered asynchronously through this listener rather than
            // fetched here; IsXpromoEventActive returns false until it is set.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<DashboardEventsManager>>(this,
                (ev) => {
                    eventsManager = ev.instance;
                }
            );
        }

        /// <summary>
        /// Overridable hook for supplying another storage source; the default returns the shared
        /// singleton.
        /// </summary>
        protected virtual BasementPlayerStorage GetBasementStorage()
        {
            return BasementPlayerStorage.Instance;
        }

        public virtual string GetXpromoEventCollection()
        {
            return "XpromoCollection";
        }

        /// <summary>
        /// The architecture slug depends on IsInHOF, so the same Xpromo event checks a different
        /// collection inside and outside the HOF.
        /// </summary>
        public virtual string GetXpromoEventArchitectureCollection()
        {
            if (!IsInHOF())
            {
                return "XpromoArchitectureCollection";
            } else
            {
                return "XpromoHOFArchitectureCollection";
            }
        }

        /// <summary>
        /// Maps an event tower type to its item collection slug. Default and any unlisted type
        /// throw NotImplementedException, so callers pass only Basement or TrickOrTreat, as
        /// IsCollectionValid and ShuffleNewItems do.
        /// </summary>
        public string GetCollectionName(TowerType tType)
        {
            switch (tType)
            {
                case (TowerType.Default):
                    throw new NotImplementedException();
                case (TowerType.Basement):
                    return GetBasementEventCollection();
                case (TowerType.TrickOrTreat):
                    return GetTrickOrTreatEventCollection();
                default:
                    throw new NotImplementedException();
            }
        }

        string GetBasementEventCollection()
        {
            return "BasementCollection";
        }

        /// <summary>
        /// Like the Xpromo version, this switches on IsInHOF. The TrickOrTreat architecture slug
        /// below is the same in both cases.
        /// </summary>
        string GetBasementEventArchitectureCollection()
        {
            if (!IsInHOF())
            {
                return "BasementArchitectureCollection";
            } else
            {
                return "BasementHOFArchitectureCollection";
            }
        }

        string GetTrickOrTreatEventCollection()
        {
            return "TrickOrTreatCollection";
        }

        string GetTrickOrTreatEventArchitectureCollection()
        {
            return "TrickOrTreatArchitectureCollection";
        }

        /// <summary>
        /// The debug override is checked in a fixed order: Basement wins over TrickOrTreat. Xpromo
        /// and the fallback both give Default, because Xpromo is detected separately through
        /// IsXpromoEventActive.
        /// </summary>
        public override TowerType GetTowerType()
        {
            if (overrideTowerType)
            {
                if (isDebugBasement)
                    return TowerType.Basement;

                if (isDebugTrickOrTreat)
                    return TowerType.TrickOrTreat;

                if (isDebugXpromo)
                    return TowerType.Default;

                return TowerType.Default;
            }

            // Without the override, the type comes from the active basement storage's skin. A skin
            // not listed in the switch throws instead of falling back to Default.
            if (basementStorage != null && basementStorage.IsActive())
            {
                switch (basementStorage.eventSkin)
                {
                    /*
                    *1 Add custom types based on the skin, not the eventID (more dependent on the eventID)
                    *2 The tower type is needed after the select screens are initialized > some comps use this for setup
                    *3 Also the Year Sign is dependend on this setup > therefore reading certain event parameters here is useless
                    */
                    case(BasementPlayerStorage.EventSkin.Basement):
                        return TowerType.Basement;
                    case(BasementPlayerStorage.EventSkin.TrickOrTreat):
                        return TowerType.TrickOrTreat;
                    default:
                        throw new UnityException (basementStorage.eventSkin + " basement skin does not define tower type!");
                }
            }

            return TowerType.Default;
        }

        /// <summary>
        /// For Basement, TrickOrTreat or an active Xpromo, a collection must have that event's
        /// architecture slug, a weight of at least 1 and unlocked items for the floor. Only a
        /// default tower with no Xpromo uses the base rule.
        /// </summary>
        protected override bool IsArchitectureCollectionValid(TowerCollectionKeeper collection, int floorNumber)
        {
            bool valid = true;

            if (currentTowerType == TowerType.Basement)
            {
                if (collection.Slug != GetBasementEventArchitectureCollection()) valid = false;
            }
            else if (currentTowerType == TowerType.TrickOrTreat)
            {
                if (collection.Slug != GetTrickOrTreatEventArchitectureCollection()) valid = false;
            }
            else if (IsXpromoEventActive())
            {
                if (collection.Slug != GetXpromoEventArchitectureCollection()) valid = false;
            }
            else
            {
                return base.IsArchitectureCollectionValid(collection, floorNumber);
            }

            // These checks run only for the event branches, because the default branch has already
            // returned.
            valid = valid && collection.Weight >= 1;
            valid = valid && CollectionHasUnlockedItems(collection, floorNumber);

            return valid;
        }

        /// <summary>
        /// Checks run in this order: the floor-generator shortcut, then the event tower types, then
        /// Xpromo, then the base rule. For a Basement tower, only the Basement collection passes,
        /// and it passes even with a weight below 1. For a default tower, both event collections
        /// are rejected.
        /// </summary>
        protected override bool IsCollectionValid(TowerCollectionKeeper collectionKeeper, int floorNumber)
        {
            bool valid = (collectionKeeper.Weight) >= 1;

            // Interrupt the usual decision process for the scene generation.
            if (valid && levelModuleMaster != null && levelModuleMaster.IsInFloorGeneratorScene()) return valid;

            // In each pass: a matching event type with its own slug accepts; a matching type with
            // another slug rejects; a non-matching type with this event's slug rejects. Otherwise
            // the loop moves on, so a plain collection in a default tower reaches the Xpromo
            // checks.
            var evalForCollection = new List<TowerType>() {
                TowerType.Basement, 
                TowerType.TrickOrTreat
            };

            foreach (var collectionEval in evalForCollection)
            {
                if (currentTowerType == collectionEval && collectionKeeper.Slug == GetCollectionName(collectionEval))
                {
                    return true;
                }

                if (currentTowerType == collectionEval && collectionKeeper.Slug != GetCollectionName(collectionEval))
                {
                    return false;
                }

                if (currentTowerType != collectionEval && collectionKeeper.Slug == GetCollectionName(collectionEval))
                {
                    return false;
                }
            }
            
            
            // While Xpromo is active only the Xpromo collection passes; while it is inactive the
            // Xpromo collection is always rejected.
            bool xpromoActive = IsXpromoEventActive();

            if (xpromoActive && collectionKeeper.Slug == GetXpromoEventCollection())
            {
                // Xpromo Collection forced!
                return true;
            }

            if (xpromoActive && collectionKeeper.Slug != GetXpromoEventCollection())
            {
                // Do not show default or Basement items when we have an Xpromo event!
                return false;
            }

            if (!xpromoActive && collectionKeeper.Slug == GetXpromoEventCollection())
            {
                // Xpromo Collection not allowed without the Xpromo!
                return false;
            }

            return base.IsCollectionValid(collectionKeeper, floorNumber);
        }

        /// <summary>
        /// Turns off the base rule while Xpromo is active or the tower is an event type, so the
        /// first floor can use event items.
        /// </summary>
        protected override bool ShouldForceDefaultCollectionOnFirstFloor(int floorNumber)
        {
            if (IsXpromoEventActive())
            {
                return false;
            }

            // Do not force default collection and allow Basement or Trick Or Treat to generate
            if (currentTowerType == TowerType.Basement || currentTowerType == TowerType.TrickOrTreat)
            {
                return false;
            }

            return base.ShouldForceDefaultCollectionOnFirstFloor(floorNumber);
        }

        /// <summary>
        /// Event towers have no separate ground layouts, so the ground floor is chosen from the
        /// normal floor layout pool.
        /// </summary>
        public override TowerLayout GetRandomGroundLayoutPrefabBasedOnWeight(int floorNumber, int towerSeed)
        {
            // Select Basement layouts also for ground floor!
            if (currentTowerType == TowerType.Basement || currentTowerType == TowerType.TrickOrTreat)
            {
                return GetRandomFloorLayoutPrefabBasedOnWeight(floorNumber, towerSeed);
            }

            return base.GetRandomGroundLayoutPrefabBasedOnWeight(floorNumber, towerSeed);
        }

        /// <summary>
        /// The stair position comes from towerSeed + floorNumber. For event towers a negative sum
        /// is logged and clamped to 0. C# % keeps the sign of a negative operand, so without the
        /// clamp the indexes below could go out of range.
        /// </summary>
        public override FloorStairPosition GetStairPositionForFloor(int towerSeed, int floorNumber)
        {
            int index = towerSeed + floorNumber;

            if (currentTowerType != TowerType.Default && index < 0)
            {
                Logger.Error("Received corrupted tower seed and floor number (" + towerSeed + "," + floorNumber + "). Using default value!");
                index = 0;
            }

            if (currentTowerType == TowerType.Basement)
            {
                // This walks fixedStairPositionOrder backwards as the index rises. For example,
                // with a length of 4 and an index of 5: 5 % 4 = 1, and 4 - 1 - 1 = 2.
                int stairOrderIndex = fixedStairPositionOrder.Length - 1 - (index % fixedStairPositionOrder.Length);

                return fixedStairPositionOrder[stairOrderIndex];
            }

            if (currentTowerType == TowerType.TrickOrTreat)
            {
                // Alternates between A and B. For example, seed 3 and floor 4 give an index of 7,
                // which is odd, so the result is B.
                int stairOrderIndex = (index % (2));

                if (stairOrderIndex == 0)
                {
                    return FloorStairPosition.A;
                }
                else
                {
                    return FloorStairPosition.B;
                }
            }

            return base.GetStairPositionForFloor(towerSeed, floorNumber);
        }

        /// <summary>
        /// Xpromo layouts are judged only by IsXpromoLayoutValid and never reach the base checks.
        /// While Xpromo is active, every other layout is rejected.
        /// </summary>
        protected override bool IsLayoutValid(TowerLayout towerLayout, int floorNumber)
        {
            var isXpromoEventLayout = towerLayout is XpromoEventLayout;

            if (isXpromoEventLayout)
            {
                return IsXpromoLayoutValid((XpromoEventLayout)towerLayout, floorNumber);
            }
            else if (!isXpromoEventLayout && IsXpromoEventActive())
            {
                // Do not show other floor layouts when we have Xpromo event.
                return false;
            }

            return base.IsLayoutValid(towerLayout, floorNumber);
        }

        /// <summary>
        /// Event towers continue the ground floor through the floor layout sequence, with stair
        /// position A assumed.
        /// </summary>
        public override TowerLayout GetNextGroundLayout(string currentTowerLayoutSlug)
        {
            // Ground layout is also a floor layout for Basement or Trick Or Treat
            if (currentTowerType == TowerType.Basement || currentTowerType == TowerType.TrickOrTreat)
            {
                return GetNextFloorLayout(currentTowerLayoutSlug, FloorStairPosition.A);
            }

            return base.GetNextGroundLayout(currentTowerLayoutSlug);
        }

        /// <summary>
        /// Chooses the Xpromo layout for the current stage of the event: EventTo until the
        /// transition into the event has been seen, EventDefault while the user is playing it, and
        /// EventFrom once they are leaving. The active and post phases use their own flag
        /// combinations, and a layout passes if either phase accepts it.
        /// </summary>
        protected bool IsXpromoLayoutValid(XpromoEventLayout eventLayout, int floorNumber)
        {
            if (!IsXpromoEventActive())
            {
                return false;
            }

            if (overrideTowerType)
            {
                return isDebugXpromo;
            }

            // A true result from IsXpromoEventActive outside debug mode guarantees that
            // eventsManager and the active event are not null here.
            DashboardEvent activeEvent = eventsManager.GetActiveEvent();
            CrossPromoDashboardEventManagerBase eventManager = eventsManager.GetCrossPromoDashboardEventManager(activeEvent);

            if (eventManager != null)
            {
                if (eventsManager.IsEventActive(activeEvent.functionalityBundle))
                {
                    // Xpromo game
                    if (!eventManager.GetHasSeenTransitionToEvent() && eventLayout.IsValidForEventLayoutType(XpromoEventLayout.LayoutEventType.EventTo))
                    {
                        return true;
                    }

                    if (!activeEvent.IsEventCompletedByUser() && eventManager.GetHasSeenTransitionToEvent() && eventLayout.IsValidForEventLayoutType(XpromoEventLayout.LayoutEventType.EventDefault))
                    {
                        return true;
                    }

                    if (activeEvent.IsEventCompletedByUser() && !eventManager.GetHasSeenTransitionFromEvent() && eventLayout.IsValidForEventLayoutType(XpromoEventLayout.LayoutEventType.EventFrom))
                    {
                        return true;
                    }
                }

                if (eventsManager.IsEventInPost(activeEvent.functionalityBundle))
                {
                    // Xpromo post game
                    if (!activeEvent.IsEventCompletedByUser() && !eventManager.GetHasSeenTransitionToEvent() && eventLayout.IsValidForEventLayoutType(XpromoEventLayout.LayoutEventType.EventTo))
                    {
                        return true;
                    }

                    // In the post phase, the default layout also stops once the pre-transition out
                    // of the event has been seen. That same flag then allows EventFrom.
                    if (!activeEvent.IsEventCompletedByUser() && eventManager.GetHasSeenTransitionToEvent() && !eventManager.GetHasSeenPreTransitionFromEvent() && eventLayout.IsValidForEventLayoutType(XpromoEventLayout.LayoutEventType.EventDefault))
                    {
                        return true;
                    }

                    if (eventManager.GetHasSeenPreTransitionFromEvent() && !eventManager.GetHasSeenTransitionFromEvent() && eventLayout.IsValidForEventLayoutType(XpromoEventLayout.LayoutEventType.EventFrom))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true only when all gates pass: an events manager exists, an active event exists,
        /// its bundle is an Xpromo bundle, it has a CrossPromoDashboardEventManagerBase, and the
        /// user has started it. It also returns false once the transition out has been seen, either
        /// after completion or during the post phase.
        /// </summary>
        protected bool IsXpromoEventActive()
        {
            if (overrideTowerType)
            {
                return isDebugXpromo;
            }

            if (eventsManager == null)
            {
                return false;
            }

            DashboardEvent activeEvent = eventsManager.GetActiveEvent();

            if (activeEvent == null)
            {
                return false;
            }

            if (!DashboardEventsBundles.IsXpromoEvent(activeEvent.functionalityBundle))
            {
                return false;
            }

            CrossPromoDashboardEventManagerBase eventManager = eventsManager.GetCrossPromoDashboardEventManager(activeEvent);

            if (eventManager == null)
            {
                return false;
            }

            if (!activeEvent.GetUserStartedEvent())
            {
                return false;
            }

            // Player collected the rewards BUT we are in transition FROM MC game back to HC
            if (activeEvent.IsEventCompletedByUser() && eventManager.GetHasSeenTransitionFromEvent())
            {
                return false;
            }

            // Player finished post game but we are in transition FROM post game to HC
            if (eventsManager.IsEventInPost(activeEvent.functionalityBundle) && eventManager.GetHasSeenTransitionFromEvent())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Xpromo layouts skip the ground, floor and next-floor position rules, but only while
        /// Xpromo is active. Otherwise they are checked like any other layout.
        /// </summary>
        protected override bool CheckGroundLayoutFloorPositionRule(TowerLayout layout, FloorStairPosition stairPosition)
        {
            if (layout is XpromoEventLayout && IsXpromoEventActive())
            {
                // With XPromo enabled we override the floor position rule.
                // Just use what ever the floor position is desired by the game.
                return true;
            }

            return base.CheckGroundLayoutFloorPositionRule(layout, stairPosition);
        }

        protected override bool CheckLayoutFloorPositionRule(TowerLayout layout, int floorNumber, int towerSeed)
        {
            if (layout is XpromoEventLayout && IsXpromoEventActive())
            {
                // With XPromo enabled we override the floor position rule.
                // Just use what ever the floor position is desired by the game.
                return true;
            }
            else if (currentTowerType == TowerType.Basement)
            {
                // A Basement layout must match the stair position of this floor and also of
                // floorNumber + 1, which is what its previousStairPosition describes.
                FloorStairPosition stairPosition = GetStairPositionForFloor(towerSeed, floorNumber);
                FloorStairPosition previousStairPosition = GetStairPositionForFloor(towerSeed, floorNumber + 1);
                return layout.myStairPosition == stairPosition && layout.previousStairPosition == previousStairPosition;
            }
            else if (currentTowerType == TowerType.TrickOrTreat)
            {
                FloorStairPosition stairPosition = GetStairPositionForFloor(towerSeed, floorNumber);
                return layout.myStairPosition == stairPosition;
            }

            return base.CheckLayoutFloorPositionRule(layout, floorNumber, towerSeed);
        }

        protected override bool CheckNextLayoutFloorPositionRule(TowerLayout layout, FloorStairPosition previousStairPosition)
        {
            if (layout is XpromoEventLayout && IsXpromoEventActive())
            {
                // With XPromo enabled we override the floor position rule.
                // Just use what ever the floor position is desired by the game.
                return true;
            }

            // TrickOrTreat stairs only alternate between A and B, so any layout may follow the
            // previous one. The match for each floor is enforced in CheckLayoutFloorPositionRule.
            if (currentTowerType == TowerType.TrickOrTreat)
            {
                return true;
            }

            return base.CheckNextLayoutFloorPositionRule(layout, previousStairPosition);
        }

        // Methods for browsing floors
        public override bool HasNewItem(int floorNumber, Container c, out string itemId)
        {
            // While Xpromo is active, no new item is reported and the out value is set to an empty
            // string.
            if (IsXpromoEventActive())
            {
                itemId = string.Empty;
                return false;
            }

            return itemUnlockHistory.HasNewItem(floorNumber, c, out itemId);
        }

        public override bool HasNewItems(int floorNumber)
        {
            if (IsXpromoEventActive())
            {
                return false;
            }

            if ((currentTowerType == TowerType.TrickOrTreat))
            {
                // Special case: Return false in the HOF not showing the "New Items found/Awesome" button if a new item was generated, but only existing for the token drop of the currently played floor. 
                return false;
            }

            return itemUnlockHistory.HasNewItems(floorNumber);
        }

        /// <summary>
        /// Skipped when the first floor is forced to the default collection. Basement and
        /// TrickOrTreat pass their own collection to the item storage; other tower types pass null.
        /// The shuffled item is added to the unlock history only when it is not null or empty.
        /// </summary>
        public override void ShuffleNewItems(int currentRound, int towerSeed)
        {
            if (!ShouldForceDefaultCollectionOnFirstFloor(currentRound))
            {
                TowerCollectionKeeper selectedCollection = null;

                if (currentTowerType == TowerType.Basement  || currentTowerType == TowerType.TrickOrTreat)
                {
                    selectedCollection = GetCollection(GetCollectionName(currentTowerType));
                }

                string shuffledItem = itemStorage.ShuffleNewItems(currentRound, towerSeed, selectedCollection);
                if (!String.IsNullOrEmpty(shuffledItem))
                {
                    EventBus.Instance.Publish(new TowerItemUnlockHistoryChannel.AddItemToHistory(currentRound, shuffledItem));
                }
            }
        }

    }

    /*
    __________________
    TowerResources
    */

    public static class TowerResources
    {
        #region Cache
        /// <summary>
        /// Maps a feature name to its loaded resources. GetTowerDataFromBuild returns an entry from
        /// here when the key is present.
        /// </summary>
        private static Dictionary<string, List<UnityEngine.Object>> cache = new Dictionary<string, List<UnityEngine.Object>>();

        /// <summary>
        /// Each element is cast to T, so an entry of another type throws InvalidCastException
        /// instead of being skipped.
        /// </summary>
        private static List<T> ConvertFromCache<T>(List<UnityEngine.Object> list) where T : UnityEngine.Object
        {
            List<T> convertedList = new List<T>(list.Count);
            for (int i = 0; i < list.Count; i++)
            {
                convertedList.Add((T)(object)list[i]);
            }
            return convertedList;
        }
        #endregion

        /// <summary>
        /// Collects each resource across every skin of the named feature in the build. Null
        /// resources are logged and skipped, and duplicates are dropped, so each object appears at
        /// most once, in the order it was first found.
        /// </summary>
        static public List<T> GetTowerDataFromBuild<T>(string magicSkinFeatureName) where T : UnityEngine.Object
        {

            if (cache.ContainsKey(magicSkinFeatureName))
            {
                return ConvertFromCache<T>(cache[magicSkinFeatureName]);
            }

            var featureInventory = ResourceLoader.GetFeatureInBuild(new FeatureSkinElementSlugs(magicSkinFeatureName, null));

            List<T> resources = new List<T>();

            foreach (var fSkinInv in featureInventory.Skins)
            {
                foreach (var fSkinInvElement in fSkinInv.Resources)
                {
                    if (fSkinInvElement.resource == null)
                    {
                        Debug.LogError("null resource " + fSkinInvElement.slug);
                        continue;
                    }

                    // The cast throws if the resource is not a T; it does not filter by type.
                    T r = (T)(object)fSkinInvElement.resource;

                    if (resources.Contains(r))
                    {
                        continue;
                    }

                    resources.Add(r);
                }
            }

            return resources;
        }

    }

    /*
    __________________
    TowerUnlockingAnimations
    */

    public class TowerUnlockingAnimation : LanmeLia
    {
        /// <summary>
        /// Called at most once per Init, because Finished clears it after invoking it.
        /// </summary>
        public Action finishCallback;

        public string animationTriggerName;

        public void Init(Action callback)
        {
            this.finishCallback = callback;
        }

        public void Play()
        {
            StartCoroutine(PlayFixed());
        }

        /// <summary>
        /// Activates the object first, because an object taken from the pool may be inactive. It
        /// then waits one frame before firing the trigger on every child animation.
        /// </summary>
        IEnumerator PlayFixed()
        {
            // Might be asleep if coming from pool
            if (!gameObject.activeSelf) gameObject.SetActive(true);

            yield return true;

            AnimationHelper.StartAllAnimationsInChildren(gameObject, animationTriggerName);
        }

        /// <summary>
        /// Invoking the callback and then clearing it makes repeated calls do nothing.
        /// </summary>
        public void Finished()
        {
            if (finishCallback != null)
            {
                finishCallback();

                finishCallback = null;
            }
        }

        /// <summary>
        /// Drops the callback without invoking it, which cancels notification for an animation
        /// about to be recycled.
        /// </summary>
        public void ClearCallback()
        {
            this.finishCallback = null;
        }

    }

    /// <summary>
    /// Keeps one running unlock animation per container at most. AddAnimation spawns and registers
    /// an animation, StartAnimation plays it, and its finish callback or RecycleRunningAnimations
    /// returns it to the pool. The constructor loads all prefabs first and only then publishes this
    /// instance to listeners.
    /// </summary>
    public class TowerUnlockingAnimationsManager : BelriLin
    {
        Dictionary<Container, List<TowerUnlockingAnimation>> availableAnimationsCache;

        Dictionary<Container, TowerUnlockingAnimation> currentAnimations = new Dictionary<Container, TowerUnlockingAnimation>();

        public TowerUnlockingAnimationsManager()
        {
            LoadAnimations();

            // Sends this manager to clients
            EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<TowerUnlockingAnimationsManager>(this));
        }

        /// <summary>
        /// Returns false, and spawns nothing, when the container has no animation or already has
        /// one running. The finishCallback passed in runs only if the animation finishes while it
        /// is still registered.
        /// </summary>
        public bool AddAnimation(Transform animationParent, Container c, Action finishCallback)
        {
            // No animation for tile
            if (!availableAnimationsCache.ContainsKey(c))
            {
                return false;
            }

            // Animation for tile is already running
            if (currentAnimations.ContainsKey(c))
            {
                return false;
            }

            // Pick a random animation.
            int randIndex = UnityEngine.Random.Range(0, availableAnimationsCache[c].Count);

            var prefabAnimation = availableAnimationsCache[c][randIndex];

            // Spawn and parent animation
            var copy = PoolManager.SpawnObject(prefabAnimation.gameObject);
            prefabAnimation = copy.GetComponent<TowerUnlockingAnimation>();
            // The copy is first parented to animationParent and reset so it sits at that point. It
            // is then moved under the enclosing TowerFloorVM; SetParent keeps world pose by
            // default, so its position does not change.
            copy.transform.SetParent(animationParent);
            GameObjectHelper.ResetLocalPositionScaleRotation(copy);
            copy.transform.SetParent(animationParent.GetComponentInParent<TowerFloorVM>().transform);

            prefabAnimation.Init(() =>
            {
                // Callback can be canceled
                if (currentAnimations.ContainsKey(c))
                {
                    if (finishCallback != null)
                    {
                        finishCallback();
                    }

                    currentAnimations.Remove(c);
                    PoolManager.ReleaseObject(copy);
                }
            });

            currentAnimations.Add(c, prefabAnimation);

            return true;
        }

        /// <summary>
        /// Requires an earlier successful AddAnimation for the same container; otherwise it logs an
        /// error and does nothing.
        /// </summary>
        public void StartAnimation(Container c)
        {
            if (!currentAnimations.ContainsKey(c))
            {
                Logger.Error("Trying tos tart animation in container " + c + " but no active animation!");
                return;
            }

            currentAnimations[c].Play();
        }

        /// <summary>
        /// Indexes every prefab under each container listed in its TowerContainerInsertable slots,
        /// so one prefab can serve several containers.
        /// </summary>
        void LoadAnimations()
        {
            availableAnimationsCache = new Dictionary<Container, List<TowerUnlockingAnimation>>();

            var magicSkinAnimations = TowerResources.GetTowerDataFromBuild<GameObject>("TowerUnlockingAnimations");

            foreach (var animation in magicSkinAnimations)
            {
                var comp = animation.GetComponent<TowerContainerInsertable>();

                foreach (var cAvailable in comp.slots)
                {
                    if (availableAnimationsCache.ContainsKey(cAvailable))
                    {
                        availableAnimationsCache[cAvailable].Add(animation.GetComponent<TowerUnlockingAnimation>());
                    }
                    else
                    {
                        List<TowerUnlockingAnimation> animations = new List<TowerUnlockingAnimation>();

                        animations.Add(animation.GetComponent<TowerUnlockingAnimation>());

                        availableAnimationsCache.Add(cAvailable, animations);
                    }
                }
            }
        }

        /// <summary>
        /// Callbacks are cleared before each object is released, so no finish callback runs for a
        /// recycled animation. The map is then emptied so every container can take a new animation.
        /// </summary>
        public void RecycleRunningAnimations()
        {

            if (currentAnimations != null)
            {
                foreach (var animation in currentAnimations.Values)
                {
                    animation.ClearCallback();
                    PoolManager.ReleaseObject(animation.gameObject);
                }

                currentAnimations.Clear();
            }
        }

    }

}
