/*
 * Drives the on-screen tower as a fixed pool of floor objects, with one floor per slot transform
 * of the active tower type (default, basement or sideways trick-or-treat). Start waits for the
 * tournament manager, and then Init spawns the floors through the slot system, builds the first
 * ones around the current round and snaps each to its slot, leaving only the current floor shown.
 * After that, build events fill the pool entries next to the current floor for the new round, and
 * animation events move the floors with DOTween. A recycle step then rotates the floors list so
 * the same pool keeps advancing. The floors list, currentRound and the office's tower type are
 * shared by every step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.CollectibleItems;
using Jalbelio.DashboardEvents;
using Jalbelio.Events;
using Jalbelio.Framework.MHRandom;
using UnityEngine;
using UnityEngine.Serialization;

namespace Jalbelio.Tower
{
    [DisallowMultipleComponent]
    public class TowerVM : LanmeLia
    {
        #region Unity Editor Variables
        /// <summary>
        /// One floor is spawned per entry. In a default tower the array length sets the pool size,
        /// and after re-slotting, the list index of each floor is the index of the slot it sits
        /// under.
        /// </summary>
        public Transform[] slotPositions;
        /// <summary>
        /// Used instead of slotPositions for Basement towers. It needs at least three entries,
        /// because BuildBottomFloor reaches two floors past the current one.
        /// </summary>
        public Transform[] basementSlotPositions;
        /// <summary>
        /// Used for TrickOrTreat towers. BuildNextSidewaysFloor writes to index 1, so at least two
        /// entries are needed.
        /// </summary>
        public Transform[] sidewaysSlotPositions;
        #endregion

        #region Normal Variables
        /// <summary>
        /// The pool of spawned floors, in slot order. Recycling rotates this list instead of
        /// creating or destroying floors. It stays null until Init runs, so the event handlers that
        /// loop over it assume Init has happened.
        /// </summary>
        protected List<TowerFloorVM> floors;
        /// <summary>
        /// The pool size, copied in Init from the slot array length of the current tower type.
        /// </summary>
        protected int maxVisibleFloors;
        /// <summary>
        /// List index of the current floor, which is the only one MoveFloorsToTheirSlot leaves
        /// active. It is 1 for default towers, so one floor sits below it, and 0 for basement and
        /// sideways towers.
        /// </summary>
        protected int defaultVisibleFloorIndex = 1;
        /// <summary>
        /// The round the tower shows. It comes from the tournament model or from debugFakeRound, is
        /// raised by the level-up and level-down animations (by 2 during the elevator event), and
        /// is the round key for the item unlock history.
        /// </summary>
        protected int currentRound = 1;

        /// <summary>
        /// True between StartGame and BeforeStopGame. Only those two handlers set it, and they are
        /// subscribed only when the level module enables unlocks during a round.
        /// </summary>
        protected bool gameRunning;
        #endregion

        #region Debug
        /// <summary>
        /// In a debug build, a positive value switches Start to a self-driving mode that uses this
        /// round and a random seed.
        /// </summary>
        public int debugFakeRound;
        #endregion

        /// <summary>
        /// When false, MoveLadders does nothing, and ladder items stay on the floor they were built
        /// in.
        /// </summary>
        public bool moveLadderToAboveFloor = true;
        public int towerSeed;
        /// <summary>
        /// When true, a default tower does not run the real level-up on the elevator event. It
        /// recycles after a one-second delay instead, and the real animation is started from
        /// BuildNextFloor.
        /// </summary>
        public bool towerOnTheTopPartOfScreen;

        #region Cached references
        private TowerManagerOffice towerManagerOffice;
        private TowerTournamentManager turneyChief;
        private DashboardEventsManager dashboardEventsManager;
        private TowerLevelMHModuleMaster levelModuleMaster;
        #endregion
        
        #region Unity Crap
        /// <summary>
        /// Subscribes to provider events instead of looking the managers up directly. Init runs
        /// from the tournament manager handler, once the round and seed are known.
        /// </summary>
        private void Start()
        {
            base.Start();
            if (Debug.isDebugBuild && debugFakeRound > 0)
            {
                currentRound = debugFakeRound;

                // Unity's integer Range excludes its max, so the seed falls in 1..64999.
                towerSeed = UnityEngine.Random.Range(1, 65000);
                // Init is delayed two seconds. From 20 seconds on, the level-up animation repeats
                // every 4 seconds, so the tower cycles without any game input.
                Invoke(nameof(Init), 2f);

                InvokeRepeating(nameof(StartLevelUpAnimation), 20f, 4f);
            }
            else
            {
                // Must be assigned before AddListeners below, which reads it to decide whether to
                // subscribe to item unlock events. On the debug path it stays null, so those
                // events are not subscribed there.
                levelModuleMaster = GetMHModule<TowerLevelMHModuleMaster>();
                EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<TowerManagerOffice>>(this, ev => { towerManagerOffice = ev.instance; });
                EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<AlraVex.BaseTournamentManager>>(this, e =>
                {
                    // The cast assumes the provided tournament manager is a
                    // TowerTournamentManager, and throws InvalidCastException otherwise.
                    turneyChief = (TowerTournamentManager) e.instance;

                    currentRound = turneyChief.modelAsTower.GetRoundNumber();
                    towerSeed = turneyChief.modelAsTower.GetTowerSeed();
                    // Init returns early once floors exist, so a repeated provider event does not
                    // respawn the pool.
                    Init();
                });
                EventBus.Instance.AddListener<LeaderboardChannel.NewLeadearboardModalOpened>(this, (e) =>
                {
                    for (var i = 0; i < floors.Count; i++)
                    {
                        floors[i].RebuildArchitecture();
                    }
                });
                EventBus.Instance.AddListener<TowerChannel.FloorNumberChangedAfterHOFReset>(this, (e) =>
                {
                    for (var i = 0; i < floors.Count; i++)
                    {
                        // Keeps each floor's offset from the old number. For example, with old 10
                        // and new 3, a floor numbered 11 becomes 4.
                        floors[i].UpdateTowerFloor(e.newFloorNumber + (floors[i].floorNumber - e.oldFloorNumber));
                    }
                });
                EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<DashboardEventsManager>>(this, ev => { dashboardEventsManager = ev.instance; });
            }

            AddListeners();
        }



        #endregion

        protected void AddListeners()
        {
            EventBus.Instance.AddListener<TowerChannel.StartElevatorUp>(this, ev =>
            {
                DoAnimation(ev.isDebug);
            });

            EventBus.Instance.AddListener<TowerChannel.BuildLastFloor>(this, e =>
            {
                BuildNextFloor(e.isDebug);
            });

            // Item unlock tracking is wired only when the level module exists and its
            // unlock_items_during_round setting is true.
            if (levelModuleMaster != null && levelModuleMaster.unlock_items_during_round.AsBool)
            {
                EventBus.Instance.AddListener<CollectibleItemChannel.ItemUnlocked>(this, AtItemUnlocked);
                EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
                EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);    
            }
        }

        private void AtStartGame(GameChannel.StartGame e)
        {
            gameRunning = true;
        }

        private void AtBeforeStopGame(GameChannel.BeforeStopGame e)
        {
            gameRunning = false;
        }

        /// <summary>
        /// Starts the unboxing sequence for an item unlocked while a game runs. The item must
        /// belong to the current floor's blueprint collection, and the current layout must have a
        /// slot that the item's prefab fits and that holds a TowerItem marked as an unboxing
        /// container. The history entry is keyed by currentRound.
        /// </summary>
        private void AtItemUnlocked(CollectibleItemChannel.ItemUnlocked e)
        {
            if (!gameRunning)
            {
                return;
            }

            var currentFloor = GetCurrentFloor();
            if (currentFloor != null && currentFloor.blueprintCollection != null && currentFloor.blueprintCollection.GetItem(e.itemId) != null)
            {
                var unboxingContainerFound = false;
                if (currentFloor.slotsInLayout != null)
                {
                    // A missing prefab or a missing insertable component ends the handler without
                    // any history entry or animation.
                    var prefab = towerManagerOffice.itemStorage.GetItemPrefab(e.itemId);
                    if (prefab == null)
                    {
                        return;
                    }
                    
                    var prefabComp = prefab.GetComponent<TowerContainerInsertable>();
                    if (prefabComp == null)
                    {
                        return;
                    }

                    TowerItem probableUnboxedItem = null;
                    // Every slot is checked. One fitting slot with an unboxing container is
                    // enough, and later slots cannot clear the flag.
                    foreach (TowerContainerSlot slot in currentFloor.slotsInLayout)
                    {
                        if (prefabComp.Fits(slot))
                        {
                            probableUnboxedItem = slot.GetComponentInChildren<TowerItem>();
                            if (probableUnboxedItem != null && probableUnboxedItem.isUnboxingContainer)
                            {
                                unboxingContainerFound = true;
                            }
                        }
                    }
                }
                
                if (unboxingContainerFound)
                {
                    EventBus.Instance.Publish(new TowerItemUnlockHistoryChannel.AddItemToHistory(currentRound, e.itemId));
                    // Handled by the listener registered in Init, which calls DoNewItemUnlock on
                    // the current floor.
                    EventBus.Instance.Publish(new TowerChannel.StartUnboxingAnimation());    
                }
            }
        }

        private void DoAnimation(bool isDebug = false)
        {
            switch (towerManagerOffice.currentTowerType)
            {
                case TowerType.Default:
                    // Check if bottom of tower is visible on screen
                    if (!towerOnTheTopPartOfScreen)
                    {
                        StartLevelUpAnimation(isDebug);
                    }
                    else
                    {
                        FakeLevelUpAnimation(isDebug);
                    }

                    break;
                case TowerType.TrickOrTreat:
                    StartLevelUpAnimation(isDebug);
                    break;
                case TowerType.Basement:
                    FakeLevelDownAnimation(isDebug);
                    break;
                default:
                    throw new UnityException(towerManagerOffice.currentTowerType + " not implemented!");
            }
        }

        /// <summary>
        /// Fills the pool entries for the new round. During the elevator dashboard event, a default
        /// tower builds two floors, to match the two-floor animation and the double rotation in
        /// recycling.
        /// </summary>
        private void BuildNextFloor(bool isDebug = false)
        {
            switch (towerManagerOffice.currentTowerType)
            {
                case TowerType.Default:
                    if (dashboardEventsManager != null && dashboardEventsManager.IsEventActive("the_elevator"))
                    {
                        BuildTopFloors();
                    }
                    else
                    {
                        BuildTopFloor();   
                    }
                    // A default tower placed at the top starts the real animation here. Its
                    // completion callback skips recycling, which FakeLevelUpAnimation does
                    // instead.
                    if (towerOnTheTopPartOfScreen)
                    {
                        StartLevelUpAnimation(isDebug);
                    }
                    break;
                case TowerType.Basement:
                    BuildBottomFloor();
                    StartLevelDownAnimation(isDebug);
                    break;
                case TowerType.TrickOrTreat:
                    BuildNextSidewaysFloor();
                    break;
                default:
                    throw new UnityException(towerManagerOffice.currentTowerType + " not implemented!");
            }
        }

        #region Unity Crap

        protected void RemoveListeners()
        {
            EventBus.Instance.RemoveAllListeners(this);
        }

        /// <summary>
        /// Removes every listener this object registered, including the lambdas added in Start and
        /// Init, so no handler runs against a destroyed tower.
        /// </summary>
        private void OnDestroy()
        {
            RemoveListeners();
        }

        #endregion

        #region Public
        /// <summary>
        /// Spawns and lays out the floor pool once; later calls return at once while floors is
        /// non-empty. Any exception is logged and stops the setup at the point where it happened.
        /// </summary>
        public void Init()
        {
            try
            {
                if (floors != null && floors.Count > 0)
                {
                    return;
                }

                //Setup variables dependent upon Tower Type
                towerManagerOffice.currentTowerType = towerManagerOffice.GetTowerType();
                towerManagerOffice.towerPositionOnScreen = towerOnTheTopPartOfScreen ? TowerManagerOffice.TowerPositionOnScreen.Top : TowerManagerOffice.TowerPositionOnScreen.Bottom;
                // default towers start from the second floor
                switch (towerManagerOffice.currentTowerType)
                {
                    case TowerType.Default:
                        defaultVisibleFloorIndex = 1;
                        maxVisibleFloors = slotPositions.Length;
                        break;
                    case TowerType.Basement:
                        defaultVisibleFloorIndex = 0;
                        maxVisibleFloors = basementSlotPositions.Length;
                        break;
                    case TowerType.TrickOrTreat:
                        defaultVisibleFloorIndex = 0;
                        maxVisibleFloors = sidewaysSlotPositions.Length;
                        break;
                    default:
                        throw new UnityException(towerManagerOffice.currentTowerType + " not implemented!");
                }
                
                towerManagerOffice.ShuffleNewItems(currentRound, towerSeed);
                
                // The capacity is only a hint. The list starts empty and is filled by the spawn
                // callbacks below.
                floors = new List<TowerFloorVM>(maxVisibleFloors);

                for (var i = 0; i < maxVisibleFloors; i++)
                {
                    string floorID = string.Empty;
                    GameObject attachGameObject = null;
    
                    switch (towerManagerOffice.currentTowerType)
                    {
                        case TowerType.Default:
                            floorID = "tower_floor";
                            attachGameObject = slotPositions[i].gameObject;
                            break;
                        case TowerType.Basement:
                            floorID = "tower_floor_basement";
                            attachGameObject = basementSlotPositions[i].gameObject;
                            break;
                        case TowerType.TrickOrTreat:
                            floorID = "tower_floor_trick_or_treat";
                            attachGameObject = sidewaysSlotPositions[i].gameObject;
                            break;
                        default:
                            throw new NotImplementedException();
                    }

                    // Each floor prefab is spawned under its slot through the slot channel. The
                    // callback prefixes the instance name with the loop index and adds the floor
                    // to the pool only if it carries a TowerFloorVM, so floors are added in
                    // callback order.
                    EventBus.Instance.Publish(new SlotChannel.AttachPrefab("TowerCommonSkin", "TowerFloor", floorID,
                        instance =>
                        {
                            instance.name = i + " " + instance.name;

                            var floor = instance.GetComponent<TowerFloorVM>();
                            if (floor == null)
                            {
                                Debug.LogError("TowerFloor prefab does not have TowerFloorVM !");
                            }
                            else
                            {
                                floors.Add(floor);
                            }
                        }
                        , attachGameObject, false));
                }

                // Only floors whose spawn callback has already run are counted here. Zero means
                // none arrived or none had a TowerFloorVM, and setup stops before building.
                if (floors.Count == 0)
                {
                    Debug.LogError("No floors were generated, abort");
                    return;
                }

                BuildInitialFloors();

                MoveFloorsToTheirSlot();

                // Registered here rather than in AddListeners, so no unboxing request is handled
                // until the floors exist.
                EventBus.Instance.AddListener<TowerChannel.StartUnboxingAnimation>(this, (e) =>
                {
                    TowerFloorVM currentFloor = GetCurrentFloor();
                    currentFloor.DoNewItemUnlock(true);
                });
                
                // savae item unlock history
                EventBus.Instance.Publish(new TowerItemUnlockHistoryChannel.SaveItemUnlockHistory(true));
                
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        #endregion

        #region Floors and Layout
        private void BuildInitialFloors()
        {
            switch (towerManagerOffice.currentTowerType)
            {
                case TowerType.Default:
                    BuildInitialFloorsDefault();
                    break;
                case TowerType.Basement:
                    BuildInitialFloorsBasement();
                    break;
                case TowerType.TrickOrTreat:
                    BuildInitialFloorsSideways();
                    break;
                default:
                    throw new UnityException(towerManagerOffice.currentTowerType + " not implemented!");
            }
        }

        /// <summary>
        /// Gives the pool consecutive floor numbers starting one below the round, which puts the
        /// current floor at index 1. For example, with currentRound 5, indices 0, 1 and 2 get 4, 5
        /// and 6. Numbers at or below 0 are initialised but not built, and index 1 has its special
        /// items marked as shown.
        /// </summary>
        private void BuildInitialFloorsDefault()
        {
            var requestedFloor = currentRound - 1;
            for (var i = 0; i < floors.Count; i++)
            {
                var xfloor = floors[i];

                xfloor.Init(requestedFloor, towerSeed);
                if (requestedFloor > 0)
                {
                    xfloor.Build(requestedFloor, towerSeed);
                    if (i == 1)
                    {
                        xfloor.MarkSpecialItemsAsShown();
                    }
                }

                // Only the floor numbered currentRound, which is index 1, can announce locked
                // boxes.
                if (requestedFloor == currentRound && xfloor.HasBoxes())
                {
                    EventBus.Instance.Publish(new TowerFloorChannel.LockedItemsShown());
                }

                if (i == defaultVisibleFloorIndex)
                {
                    // Ladders of the floor below the current one are moved into the current floor.
                    MoveLadders(floors[i - 1], xfloor);
                }

                requestedFloor++;
            }
        }

        /// <summary>
        /// The current floor is index 0 and is numbered currentRound. Deeper entries get
        /// currentRound + i and only a ladder, so round 5 gives 5, 6, 7. Only the current floor is
        /// fully built, and the ladder of index 1 is moved into it, so at least two floors are
        /// needed.
        /// </summary>
        private void BuildInitialFloorsBasement()
        {
            var requestedFloor = currentRound;
            for (var i = 0; i < floors.Count; i++)
            {
                var basementFloor = floors[i];
                basementFloor.Init(requestedFloor + i, towerSeed);
                if (i != 0)
                {
                    basementFloor.BuildLadder(requestedFloor + i, towerSeed);
                }
            }

            var currentFloor = GetCurrentFloor();
            currentFloor.Build(currentRound, towerSeed);
            MoveLadders(floors[1], currentFloor);

            if (currentFloor.HasBoxes())
            {
                EventBus.Instance.Publish(new TowerFloorChannel.LockedItemsShown());
            }
        }
        /// <summary>
        /// Every floor is initialised with currentRound + i, but only index 0, the current one, is
        /// built and has its custom animations started.
        /// </summary>
        private void BuildInitialFloorsSideways()
        {
            var requestedFloor = currentRound;

            for (var i = 0; i < floors.Count; i++)
            {
                var singleFloor = floors[i];
                singleFloor.Init(requestedFloor + i, towerSeed);
            }
            
            TowerFloorVM currentFloor = GetCurrentFloor();
            currentFloor.Build(currentRound, towerSeed);
            currentFloor.StartCustomAnimations();

            if (currentFloor.HasBoxes())
            {
                EventBus.Instance.Publish(new TowerFloorChannel.LockedItemsShown());
            }
        }

        /// <summary>
        /// Builds the last two pool entries for the elevator's two-floor jump: index Count-2 gets
        /// the previous round and index Count-1 the model's current round. With four floors and
        /// round 7, index 2 becomes floor 6 and index 3 becomes floor 7. Ladders of index 2 move
        /// into index 3, and with three or more floors, ladders of index 1 move into index 2.
        /// </summary>
        private void BuildTopFloors()
        {
            var floorNum = turneyChief.modelAsTower.GetRoundNumber();
            TowerFloorVM floorJustAbove = floors[floors.Count - 2];
            floorJustAbove.Build(floorNum - 1, turneyChief.modelAsTower.GetTowerSeed());
            // Each floor is shown only when the model's round is above zero.
            floorJustAbove.gameObject.SetActive(turneyChief.modelAsTower.GetRoundNumber() > 0);
            
            // The shuffle for the new round runs after the previous-round floor is built and
            // before the new floor is built.
            towerManagerOffice.ShuffleNewItems(floorNum, towerSeed);
            TowerFloorVM newFloor = floors[floors.Count - 1];
            newFloor.Build(floorNum, turneyChief.modelAsTower.GetTowerSeed());
            newFloor.gameObject.SetActive(turneyChief.modelAsTower.GetRoundNumber() > 0);
            MoveLadders(floorJustAbove, newFloor);
            if (floors.Count >= 3)
            {
                MoveLadders(floors[floors.Count - 3], floorJustAbove);
            }

            if (newFloor.HasBoxes())
            {
                EventBus.Instance.Publish(new TowerFloorChannel.LockedItemsShown());
            }
            
            newFloor.MarkSpecialItemsAsShown(); 
            
            // save item unlock history
            EventBus.Instance.Publish(new TowerItemUnlockHistoryChannel.SaveItemUnlockHistory(true));
        }
        /// <summary>
        /// Builds pool entry Count-2 as the new round's floor and leaves the last entry untouched.
        /// The shuffle uses the cached towerSeed, while Build reads the model's seed again.
        /// </summary>
        private void BuildTopFloor()
        {
            var floorNum = turneyChief.modelAsTower.GetRoundNumber();
            
            towerManagerOffice.ShuffleNewItems(floorNum, towerSeed);

            TowerFloorVM newFloor = floors[floors.Count - 2];
            newFloor.Build(floorNum, turneyChief.modelAsTower.GetTowerSeed());
            newFloor.gameObject.SetActive(turneyChief.modelAsTower.GetRoundNumber() > 0);
            // Guards the Count-3 index, which exists only with more than two floors.
            if (floors.Count > 2)
            {
                MoveLadders(floors[floors.Count - 3], newFloor);
            }
            
            if (newFloor.HasBoxes())
            {
                EventBus.Instance.Publish(new TowerFloorChannel.LockedItemsShown());
            }
            
            newFloor.MarkSpecialItemsAsShown();
            
            // save item unlock history
            EventBus.Instance.Publish(new TowerItemUnlockHistoryChannel.SaveItemUnlockHistory(true));
        }

        /// <summary>
        /// Basement counterpart of the top-floor build. The entry after the current one becomes the
        /// new round's floor and is shown, and the entry after that gets only a ladder for the next
        /// round, whose ladders are then moved up into the new floor. With round 8 and current
        /// index 0, index 1 becomes floor 8 and index 2 a ladder for 9.
        /// </summary>
        private void BuildBottomFloor()
        {
            var floorNum = turneyChief.modelAsTower.GetRoundNumber();
            
            towerManagerOffice.ShuffleNewItems(floorNum, towerSeed);

            TowerFloorVM floorJustBelow = floors[defaultVisibleFloorIndex + 1];
            floorJustBelow.Build(floorNum, turneyChief.modelAsTower.GetTowerSeed());
            floorJustBelow.gameObject.SetActive(true);
            TowerFloorVM newFloor = floors[defaultVisibleFloorIndex + 2];
            newFloor.BuildLadder(floorNum + 1, turneyChief.modelAsTower.GetTowerSeed());

            MoveLadders(newFloor, floorJustBelow);
            if (floorJustBelow.HasBoxes())
            {
                EventBus.Instance.Publish(new TowerFloorChannel.LockedItemsShown());
            }

            floorJustBelow.MarkSpecialItemsAsShown();
            
            // save item unlock history
            EventBus.Instance.Publish(new TowerItemUnlockHistoryChannel.SaveItemUnlockHistory(true));
        }
        /// <summary>
        /// Sideways counterpart: index 1, next in line after the current index 0, is built for the
        /// new round and its custom animations are started.
        /// </summary>
        private void BuildNextSidewaysFloor()
        {
            var floorNum = turneyChief.modelAsTower.GetRoundNumber();
            towerManagerOffice.ShuffleNewItems(floorNum, towerSeed);
            TowerFloorVM floorJustBehind = floors[1];
            floorJustBehind.Build(floorNum, turneyChief.modelAsTower.GetTowerSeed());
            floorJustBehind.gameObject.SetActive(turneyChief.modelAsTower.GetRoundNumber() > 0);
            floorJustBehind.StartCustomAnimations();

            if (floorJustBehind.HasBoxes())
            {
                EventBus.Instance.Publish(new TowerFloorChannel.LockedItemsShown());
            }

            floorJustBehind.MarkSpecialItemsAsShown();
            
            // save item unlock history
            EventBus.Instance.Publish(new TowerItemUnlockHistoryChannel.SaveItemUnlockHistory(true));
        }
        #endregion
        #region Animations
        /// <summary>
        /// Plays every active DOTweenAnimation on the floor roots whose id matches the move for
        /// this tower type, all at once. It then publishes the finished event and, except where
        /// FakeLevelUpAnimation owns recycling, rotates the pool. It raises currentRound by 1, or
        /// by 2 during the elevator event, except for TrickOrTreat towers. Exceptions are logged.
        /// </summary>
        public void StartLevelUpAnimation(bool isDebug = false)
        {
            try
            {
                EventBus.Instance.Publish(new TowerChannel.TowerFloorUpAnimationStart());

                //play the animations that have currentLevelUpAnimationID
                var seq = DOTween.Sequence();

                //get all the dotween animations inside the floor
                List<DOTweenAnimation> dotweens = new List<DOTweenAnimation>();

                for (int i = 0; i < floors.Count; i++)
                {
                    // GetComponents reads only the floor root objects, not their children.
                    dotweens.AddRange(floors[i].GetComponents<DOTweenAnimation>());
                }

                var currentLevelUpAnimationID = string.Empty;

                if (towerManagerOffice.currentTowerType == TowerType.TrickOrTreat)
                {
                    currentLevelUpAnimationID = "MOVE_FLOOR_SIDEWAYS";
                }
                else
                {
                    if (dashboardEventsManager != null && dashboardEventsManager.IsEventActive("the_elevator"))
                    {
                        currentRound += 2;
                        currentLevelUpAnimationID = "MOVE_TWO_FLOORS_ELEVATOR";
                    }
                    else
                    {
                        currentRound += 1;
                        currentLevelUpAnimationID = "MOVE_FLOOR_ELEVATOR";
                    }
                }

                foreach (DOTweenAnimation doTweenAnim in dotweens)
                {
                    if (doTweenAnim.id == currentLevelUpAnimationID)
                    {
                        if (doTweenAnim.isActiveAndEnabled)
                        {
                            // The old tween is killed and a new one is created, so each run gets a
                            // fresh tween instead of reusing the previous one.
                            if (doTweenAnim.tween != null) doTweenAnim.tween.Kill();
                            doTweenAnim.CreateTween();
                            // Inserting at time 0 makes all matching tweens run together, and the
                            // appended callback fires after the longest of them.
                            seq.Insert(0, doTweenAnim.tween);
                        }
                    }
                }

                seq.AppendCallback(() =>
                {
                    EventBus.Instance.Publish(new TowerChannel.TowerFloorUpAnimationFinished());

                    // A Default tower placed at the top recycles elsewhere (through FakeLevelUpAnimation),
                    // so recycling here would rotate the pool twice.
                    if (!towerOnTheTopPartOfScreen || towerManagerOffice.currentTowerType == TowerType.TrickOrTreat)
                    {
                        RecycleBottomToTop(isDebug);
                    }
                });
                seq.SetAutoKill(true);

                seq.Play();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        /// <summary>
        /// Basement move: plays every active MOVE_FLOOR_BASEMENT animation on the floor roots
        /// together and raises currentRound by 1. It publishes the same start event as the
        /// level-up, but no finished event and no recycling. Those come from
        /// FakeLevelDownAnimation.
        /// </summary>
        public void StartLevelDownAnimation(bool isDebug = false)
        {
            try
            {
                EventBus.Instance.Publish(new TowerChannel.TowerFloorUpAnimationStart());
                currentRound += 1;

                var seq = DOTween.Sequence();

                //get all the dotween animations inside the floor
                List<DOTweenAnimation> dotweens = new List<DOTweenAnimation>();
                for (int i = 0; i < floors.Count; i++)
                {
                    dotweens.AddRange(floors[i].GetComponents<DOTweenAnimation>());
                }

                foreach (DOTweenAnimation doTweenAnim in dotweens)
                {
                    if (doTweenAnim.id == "MOVE_FLOOR_BASEMENT")
                    {
                        if (doTweenAnim.isActiveAndEnabled)
                        {
                            if (doTweenAnim.tween != null) doTweenAnim.tween.Kill();
                            doTweenAnim.CreateTween();
                            seq.Insert(0, doTweenAnim.tween);
                        }
                    }
                }
                seq.SetAutoKill(true);

                seq.Play();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        /// <summary>
        /// Stands in for the movement when the real animation is started elsewhere. It waits one
        /// second, then publishes the finished event and rotates the pool.
        /// </summary>
        private void FakeLevelUpAnimation(bool isDebug)
        {
            float duration = 1f;
            var seq = DOTween.Sequence();
            seq.AppendInterval(duration);
            seq.AppendCallback(() =>
            {
                EventBus.Instance.Publish(new TowerChannel.TowerFloorUpAnimationFinished());
                RecycleBottomToTop(isDebug);
            });
            seq.SetAutoKill(true);

            seq.Play();
        }
        private void FakeLevelDownAnimation(bool isDebug)
        {
            float duration = 1f;
            var seq = DOTween.Sequence();
            seq.AppendInterval(duration);
            seq.AppendCallback(() =>
            {
                EventBus.Instance.Publish(new TowerChannel.TowerFloorUpAnimationFinished());
                RecycleTopToBottom(isDebug);
            });
            seq.SetAutoKill(true);

            seq.Play();
        }
        #endregion

		#region Recycle Bin
		/// <summary>
		/// Moves the first floor in the list to the end, twice during the elevator event, and then
		/// re-slots every floor. For example, [A,B,C,D] becomes [B,C,D,A], so B takes slot 0 and C
		/// becomes the visible current floor at index 1. Custom animations of each moved floor are
		/// stopped first.
		/// </summary>
		public void RecycleBottomToTop(bool isDebug = false)
        {
            try
            {
                bool isElevator = dashboardEventsManager != null && dashboardEventsManager.IsEventActive("the_elevator");
                
                var floor = floors[0];
                floor.StopCustomAnimations();
                floors.RemoveAt(0);
                floors.Add(floor);
                if (isElevator)
                {
                    var floor2 = floors[0];
                    floor2.StopCustomAnimations();
                    floors.RemoveAt(0);
                    floors.Add(floor2);
                }
                MoveFloorsToTheirSlot();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            
            // A separate try block, so ElevatorUpFinished is still published if the rotation
            // failed.
            try
            {
                EventBus.Instance.Publish(new TowerChannel.ElevatorUpFinished { isDebug = isDebug });
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        /// <summary>
        /// Does the same single rotation as the non-elevator path above. With basement index 0 as
        /// current, [A,B,C] becomes [B,C,A], so B, which BuildBottomFloor built, becomes the
        /// current floor.
        /// </summary>
        public void RecycleTopToBottom(bool isDebug = false)
        {
            try
            {
                var floor = floors[0];
                floor.StopCustomAnimations();
                floors.RemoveAt(0);
                floors.Add(floor);
                MoveFloorsToTheirSlot();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            
            try
            {
                EventBus.Instance.Publish(new TowerChannel.ElevatorUpFinished() { isDebug = isDebug });
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        #endregion

        #region Utility
        
        /// <summary>
        /// floors.Count must not exceed the slot array of the type; Init makes them equal.
        /// </summary>
        protected void MoveFloorsToTheirSlot()
        {
            switch (towerManagerOffice.currentTowerType)
            {
                case TowerType.Default:
                    MoveFloorsToTheirSlotDefault();
                    break;
                case TowerType.Basement:
                    MoveFloorsToTheirSlotBasement();
                    break;
                case TowerType.TrickOrTreat:
                    MoveFloorsToTheirSlotSideways();
                    break;
                default:
                    throw new NotImplementedException();
            }
        }
        
        private void MoveFloorsToTheirSlotDefault()
        {
            //Move the floors to their slot
            for (int floor = 0; floor < floors.Count; floor++)
            {
                // Parenting keeps the world position, and the local position is zeroed next, so
                // each floor ends exactly on its slot's origin.
                floors[floor].transform.SetParent(slotPositions[floor].transform, true);
                floors[floor].transform.localPosition = Vector3.zero;
                // Only the current index stays active, which also hides floors that the build
                // steps had activated.
                floors[floor].gameObject.SetActive(floor == defaultVisibleFloorIndex);
            }
        }
        
        private void MoveFloorsToTheirSlotBasement()
        {
            for (int floor = 0; floor < floors.Count; floor++)
            {
                floors[floor].transform.SetParent(basementSlotPositions[floor].transform, true);
                floors[floor].transform.localPosition = Vector3.zero;
                floors[floor].gameObject.SetActive(floor == defaultVisibleFloorIndex);
            }
        }
        
        private void MoveFloorsToTheirSlotSideways()
        {
            for (int floor = 0; floor < floors.Count; floor++)
            {
                floors[floor].transform.SetParent(sidewaysSlotPositions[floor].transform, true);
                floors[floor].transform.localPosition = Vector3.zero;
                floors[floor].gameObject.SetActive(floor == defaultVisibleFloorIndex);
            }
        }


        /// <summary>
        /// Throws if Init has not filled floors up to this index.
        /// </summary>
        private TowerFloorVM GetCurrentFloor()
        {
            return floors[defaultVisibleFloorIndex];
        }

        /// <summary>
        /// Clears the floors
        /// </summary>
        public void RecycleAll()
        {
            // Calls RecycleLayout on every pooled floor. The floors list and its order stay
            // unchanged.
            for (int i = 0; i < floors.Count; i++)
            {
                floors[i].RecycleLayout();
            }
        }
        /// <summary>
        /// Reparents the ladder items found in one floor to another. SetParent keeps their world
        /// position, so they stay put on screen but now follow the target floor, including its
        /// active state. A null result moves nothing.
        /// </summary>
        private void MoveLadders(TowerFloorVM from, TowerFloorVM to)
        {
            if (!moveLadderToAboveFloor)
            {
                return;
            }

            var ladders = from.FindTowerItemsInFloor(Container.Ladder);
            if (ladders != null)
            {
                foreach (var go in ladders)
                {
                    go.transform.SetParent(to.transform);
                }
            }
        }
        #endregion
    }
}
