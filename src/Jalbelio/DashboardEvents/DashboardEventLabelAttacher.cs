/*
 * Shows and hides the active event's title label in a slot as game state and event status change.
 * Lifecycle and DashboardEventsChannel messages all lead to UpdateLabel. With no label attached it
 * calls CheckActiveEvent, which asks for a prefab through SlotChannel.AttachPrefab.
 * AttachPrefabCallback stores the result. When the label must go, StartOutAnimation plays OUT.
 * AtOutAnimationFinished, run when that animation ends, releases the label to the pool, clears the
 * reference and, if asked, re-checks. This gives an out-then-attach cycle. The fields
 * `eventLabelContainer`, `checkForNewEvent`, `gameRunning` and the last functionality bundle carry
 * state between these steps.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.DashboardEvents;
using Jalbelio.Navigation;
using Jalbelio.BoardV2;
using Jalbelio.Tower;
using static Jalbelio.Tower.TowerNavigationChannel;
using Jalbelio.Tower.Basement;
using static Jalbelio.Tower.Basement.BasementChannel;
using static Jalbelio.Tower.Basement.BasementNavigationChannel;

namespace Jalbelio.DashboardEvents
{
    public class DashboardEventLabelAttacher : LanmeLia
    {
        public GameObject eventLabelContainerSlot;
        /// <summary>
        /// Slot name passed to AttachPrefab when the label prefab is requested.
        /// </summary>
        public string eventLabelSlot = "slot_event_title";

        //properties
        private DashboardEventsManager eventsManager;
        private GameObject eventLabelContainer;
        /// <summary>
        /// Written by StartOutAnimation and read by AtOutAnimationFinished to decide whether to
        /// look for a new event.
        /// </summary>
        private bool checkForNewEvent;
        /// <summary>
        /// True from StartGame until a BeforeStopGame whose result is not PreReshuffle.
        /// CheckActiveEvent attaches nothing while it is false.
        /// </summary>
        private bool gameRunning;
        /// <summary>
        /// Bundle of the event the current label was initialised for. A different active bundle
        /// forces the label out and a re-check.
        /// </summary>
        private string lastActiveEventFuntionalityBundle = string.Empty;

        void Start()
        {
            AddListeners();
        }

        void OnDestroy()
        {
            eventBus.RemoveAllListeners(this);
        }

        private void AddListeners()
        {
            eventBus.AddListener<ProviderRequestAsync<DashboardEventsManager>>(this, delegate (ProviderRequestAsync<DashboardEventsManager> e)
            {
                this.eventsManager = e.instance;
            });
            eventBus.AddListener<GameChannel.BoardReadyAfterInitPlayer>(this, AtBoardReadyAfterInitPlayer);
            eventBus.AddListener<BoardV2Channel.BoardReadyAfterInitPlayer>(this, AtBoardV2ReadyAfterInitPlayer);

            eventBus.AddListener<GameChannel.StartGame>(this, AtStartGame);
            eventBus.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
            eventBus.AddListener<DashboardEventsChannel.EventStatusChanged>(this, AtEventStatusChanged);
            eventBus.AddListener<DashboardEventsChannel.UpdatedEventsFromServer>(this, AtUpdatedEventsFromServer);
            eventBus.AddListener<DashboardEventsChannel.DashboardEventHideLabel>(this, AtDashboardEventHideLabel);
            eventBus.AddListener<DashboardEventsChannel.DashboardEventTryShowLabel>(this, this.AtDashboardEventTryShowLabel);
            eventBus.AddListener<NavigationChannel.AutoClose>(this, this.AtAutoCloseNode);
        }

        private void AtStartGame(GameChannel.StartGame e)
        {
            gameRunning = true;

            UpdateLabel();
        }

        private void AtBoardReadyAfterInitPlayer(GameChannel.BoardReadyAfterInitPlayer e)
        {
        }

        private void AtBoardV2ReadyAfterInitPlayer(BoardV2Channel.BoardReadyAfterInitPlayer e)
        {

        }

        private void AtBeforeStopGame(GameChannel.BeforeStopGame e)
        {
            // A PreReshuffle result keeps the game marked as running and the label shown. A null
            // result counts as a stop.
            if (e.gameResult == null || (e.gameResult != null && e.gameResult.GetResult() != ResultType.PreReshuffle))
            {
                gameRunning = false;
                // Passing false means no new label is looked for after this OUT animation.
                StartOutAnimation(false);
            }
        }

        private void AtUpdatedEventsFromServer(DashboardEventsChannel.UpdatedEventsFromServer e)
        {
            UpdateLabel();
        }

        private void AtDashboardEventHideLabel(DashboardEventsChannel.DashboardEventHideLabel e)
        {
            StartOutAnimation(false);
        }

        private void AtEventStatusChanged(DashboardEventsChannel.EventStatusChanged e)
        {
            UpdateLabel();
        }

        private void AtDashboardEventTryShowLabel(DashboardEventsChannel.DashboardEventTryShowLabel e)
        {
            UpdateLabel();
        }

        protected void AtAutoCloseNode(NavigationChannel.AutoClose ev)
        {
            // Only type names are compared, so closing any screen type named ExtendedMenuScreen
            // refreshes the label.
            if (ev.sender.GetType().Name == typeof(ExtendedMenuScreen).Name)
            {
                UpdateLabel();
            }
        }

        private void UpdateLabel()
        {
            if (eventsManager == null)
                return;
            
            DashboardEvent activeEvent = eventsManager.GetActiveEvent();

            // With no label attached there is nothing to update, so the code tries to attach one
            // instead.
            if(eventLabelContainer == null)
            {
                CheckActiveEvent();
                return;
            }

            if (activeEvent == null || !activeEvent.titleLabel)
            {
                StartOutAnimation(true);
            } else if (eventsManager.GetActiveEventStatus() != DashboardEvent.Status.Active || 
                (eventsManager.GetActiveEventStatus() == DashboardEvent.Status.Active && activeEvent.isChallenge && activeEvent.IsEventCompletedByUser())) //Deactivates the label when the challenge is completed
            { 
                StartOutAnimation(true);
            } else if (activeEvent != null && lastActiveEventFuntionalityBundle != activeEvent.functionalityBundle)
            {
                StartOutAnimation(true);
            } else
            {
                // Same event still valid: re-Init refreshes the text. The label's
                // `listenersAttached` flag stops its listeners being added twice.
                eventLabelContainer.GetComponent<DashboardEventLabel>().Init(activeEvent);
            }
        }

        private void CheckActiveEvent()
        {
            if (!gameRunning || eventsManager == null)
                return;

            DashboardEvent activeEvent = eventsManager.GetActiveEvent();
            if (activeEvent == null)
                return;

            if (!IsActiveEventValid(activeEvent))
                return;

            // True when the event has a title label and is not a challenge the user has already
            // completed.
            if ((activeEvent.titleLabel && !activeEvent.isChallenge) || (activeEvent.titleLabel && activeEvent.isChallenge && !activeEvent.IsEventCompletedByUser()))
            {
                DashboardEvent.Status currentStatus = eventsManager.GetActiveEventStatus();
                // A label is requested only while the event is Active and the user has seen it
                // active.
                if ( currentStatus == DashboardEvent.Status.Active && activeEvent.GetUserHasSeenActive())
                {
                    string labelPrefabToUse = "DefaultEventTitleLabel";

                    // Challenge events get a different prefab from all other events.
                    if (activeEvent.isChallenge)
                    {
                        labelPrefabToUse = "ChallengeEventTitleLabel";
                    }
                    //Check for attaching
                    eventBus.Publish(new SlotChannel.AttachPrefab("DashboardEventPopup", labelPrefabToUse, eventLabelSlot, AttachPrefabCallback, gameObject));
                }

                // Both callers arrive here with `eventLabelContainer` null, so it is non-null only
                // if AttachPrefabCallback ran during the Publish above.
                if (eventLabelContainer != null)
                {
                    lastActiveEventFuntionalityBundle = activeEvent.functionalityBundle;
                    eventLabelContainer.GetComponent<DashboardEventLabel>().Init(activeEvent);
                    StartInAnimation();
                }

            }
        }

        private bool IsActiveEventValid(DashboardEvent currentEvent)
        {
            // A speed_climber event is shown only while its custom timer runs. With no internal
            // manager found, it counts as valid.
            if (currentEvent != null && currentEvent.functionalityBundle == "speed_climber")
            {
                //only if its custom timer is running we can show this label
                IDashboardEventInternalManager manager = eventsManager.GetEventInternalManager("speed_climber");
                if (manager != null)
                {
                    SpeedClimberDashboardEventManager speedClimberManager = (SpeedClimberDashboardEventManager)manager;
                    if (!speedClimberManager.IsCustomTimerRunning())
                        return false;
                }
            }

            return true;
        }

        private void AttachPrefabCallback(GameObject go)
        {
            eventLabelContainer = go;

            // The slot starts fully transparent, so the new label stays hidden until the IN
            // animation plays.
            eventLabelContainerSlot.GetComponent<CanvasGroup>().alpha = 0;


            GameObjectHelper.ResetLocalPositionScaleRotation(eventLabelContainer);
        }

        private void StartInAnimation()
        {
            if (eventLabelContainer == null)
                return;

            AnimationHelper.StartAllAnimationsInChildren(eventLabelContainerSlot, "IN");
        }

        private void StartOutAnimation(bool checkActiveEventWhenFinished)
        {
            // The flag is stored before the null check. With no label attached no OUT animation
            // plays, so nothing reads it from this call.
            checkForNewEvent = checkActiveEventWhenFinished;

            if (eventLabelContainer == null)
                return;

            AnimationHelper.StartAllAnimationsInChildren(eventLabelContainerSlot, "OUT");
        }

        public void AtInAnimationFinished()
        {

        }

        /// <summary>
        /// Called when the OUT animation ends. The slot is hidden again and the label is returned
        /// to the pool through IPoolRelease.
        /// </summary>
        public void AtOutAnimationFinished()
        {
            eventLabelContainerSlot.GetComponent<CanvasGroup>().alpha = 0;
            if (eventLabelContainer != null)
            {
                IPoolRelease poolObj = eventLabelContainer.GetComponent<IPoolRelease>();
                if (poolObj != null)
                {
                    poolObj.ReleaseObject();
                }

            }

            // Cleared even when the label had no IPoolRelease, so the next CheckActiveEvent
            // requests a fresh prefab.
            eventLabelContainer = null;

            if (checkForNewEvent)
                CheckActiveEvent();
        }
    }
}
