/*
 * Moves the player into and out of the basement mode tied to a dashboard event. Entering marks the
 * transition complete in BasementPlayerStorage once and announces it; leaving clears basement
 * storage, the power tutorial and the "basement" FTUE before announcing a reverse transition.
 * Whenever the CIL manager arrives, events are refreshed from the server, or a basement event
 * changes status, it checks one frame later whether the stored event is over. An ended event the
 * user already saw waits for the event popup to close before leaving.
 */
using UnityEngine;
using Jalbelio.DashboardEvents;
using Jalbelio.Events;
using Jalbelio.Framework.FTUE;
using Jalbelio.CIL;
using Jalbelio.Navigation;
using Jalbelio.Base;
using Jalbelio.BoardV2;
using Jalbelio.ShuffleIDUsage;
using AlraVex;

namespace Jalbelio.Tower.Basement
{
    public class BasementTransitionManager : BelriLin
    {
        IFtueStorage ftueManager;
        CILManager cilManager;
        DashboardEventsManager eventsManager;

        /// <summary>
        /// Set when the event is in PostEvent after the user saw it active; consumed by
        /// AtNodeClosed to leave the basement once the event popup closes.
        /// </summary>
        bool resetTower;

        private static BasementTransitionManager instance;
        public static BasementTransitionManager Instance
        {
            get
            {
                return instance;
            }
        }

        public BasementTransitionManager()
        {
            instance = this;

            AddListeners();
        }

        /// <summary>
        /// Copies the active event's slug, and the type, skin and upgrade style derived from its
        /// bundle, into storage. Needs eventsManager set by UpdatedEventsFromServer and an active
        /// event, since both are read directly.
        /// </summary>
        public void SetBasementSlugAndType()
        {
            if(BasementPlayerStorage.Instance != null)
            {
                string bundle = eventsManager.GetActiveEvent().functionalityBundle;
                BasementPlayerStorage.Instance.eventSlug =  eventsManager.GetActiveEvent().slug;
                BasementPlayerStorage.Instance.eventType = BasementPlayerStorage.GetEventType(bundle);
                BasementPlayerStorage.Instance.eventSkin = BasementPlayerStorage.GetEventSkin(bundle);
                BasementPlayerStorage.Instance.eventUpgradeStyle = BasementPlayerStorage.GetUpgradeStyle(bundle);
            }
            else
            {
                UnityEngine.Debug.LogError($"BasementPlayerStorage.Instance is null when set trasition complete!");
            }
        }

        /// <summary>
        /// Resets the best round and sets transitionComplete; within this class it is reached only
        /// through StartTransitionToBasement.
        /// </summary>
        private void SetTransitionToBasementComplete()
        {
            if(BasementPlayerStorage.Instance != null)
            {
                BasementPlayerStorage.Instance.ResetBestRound();
                BasementPlayerStorage.Instance.transitionComplete = true;
            }
            else
            {
                UnityEngine.Debug.LogError($"BasementPlayerStorage.Instance is null when set trasition complete!");
            }
        }

        /// <summary>
        /// Reports false, with an error log, when storage does not exist.
        /// </summary>
        public bool IsTransitionToBasementComplete()
        {
            if(BasementPlayerStorage.Instance != null)
            {
                return BasementPlayerStorage.Instance.transitionComplete;
            }
            else
            {
                UnityEngine.Debug.LogError($"BasementPlayerStorage.Instance is null when checking if transition complete!");
            }

            return false;
        }

        /// <summary>
        /// Guarded by the stored flag, so a second call while it is set publishes nothing; the flag
        /// is set before the announcement.
        /// </summary>
        public void StartTransitionToBasement()
        {
            if(!IsTransitionToBasementComplete())
            {
                SetTransitionToBasementComplete();

                EventBus.Instance.Publish<BasementChannel.StartBasementTransition>(new BasementChannel.StartBasementTransition());
            }
        }

        private void StartTransitionFromBasement()
        {
            // Storage is wiped before both announcements are published, so listeners reading
            // storage see the cleared state.
            ResetBasementStorage();

            EventBus.Instance.Publish<BasementChannel.StartBasementTransition>(new BasementChannel.StartBasementTransition(false));
            EventBus.Instance.Publish<ShuffleIDUsageChannel.ShuffleIDUsageTrackingError>(new ShuffleIDUsageChannel.ShuffleIDUsageTrackingError(true));
        }

        private void AddListeners()
        {
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<IFtueStorage>>(this,
                (ev) => {
                    ftueManager = ev.instance;
                });

            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<CILManager>>(this, (e) =>
            {
                cilManager = e.instance;

                CheckEventHasEndedWithDelay();
            });

            EventBus.Instance.AddListener<DashboardEventsChannel.UpdatedEventsFromServer>(this, (e) =>
            {
                eventsManager = e.manager;

                CheckEventHasEndedWithDelay();
            });

            EventBus.Instance.AddListener<DashboardEventsChannel.EventStatusChanged>(this, (e) =>
            {
                if (DashboardEventsBundles.IsBasementEvent(e.dashboardEvent.functionalityBundle))
                {
                    CheckEventHasEndedWithDelay();
                }
            });
            EventBus.Instance.AddListener<NavigationChannel.AutoClose>(this, AtNodeClosed);
        }

        /// <summary>
        /// Runs the check only once both the CIL manager and the events manager have arrived and
        /// the basement is active; the check itself is deferred by one frame through
        /// AnimationQueueManager.
        /// </summary>
        void CheckEventHasEndedWithDelay()
        {
            if (cilManager == null || eventsManager == null)
            {
                return;
            }

            if(BasementPlayerStorage.Instance == null || !BasementPlayerStorage.Instance.IsActive())
            {
                return;
            }

            AnimationQueueManager.Instance.WaitOneFrame(() =>
            {
                CheckEventHasEnded();
            });
        }

        void CheckEventHasEnded()
        {
            DashboardEvent basementEvent = eventsManager.GetActiveEvent();

            // The event counts as the stored one when it is a basement event and its slug equals
            // the stored slug, or no slug has been stored yet; anything else, including no active
            // event, makes the player leave the basement at once.
            if (basementEvent != null && DashboardEventsBundles.IsBasementEvent(basementEvent.functionalityBundle) &&
               (string.IsNullOrEmpty(BasementPlayerStorage.Instance.eventSlug) || basementEvent.slug == BasementPlayerStorage.Instance.eventSlug))
            {
                DashboardEvent.Status eventStatus = eventsManager.GetEventStatus(basementEvent);

                // While the event is still Active nothing changes; statuses other than Active and
                // PostEvent are also left alone.
                if (eventStatus == DashboardEvent.Status.Active)
                {

                }
                else if (eventStatus == DashboardEvent.Status.PostEvent)
                {
                    // A user who never saw the event while active leaves now; otherwise leaving
                    // waits for the popup to close.
                    if (!basementEvent.GetUserHasSeenActive())
                    {                        
                        StartTransitionFromBasement();
                    }
                    else
                    {
                        resetTower = true;
                    }
                }
            }
            else
            {
                StartTransitionFromBasement();
            }
        }

        private void ResetBasementStorage()
        {
            if (BasementPlayerStorage.Instance != null)
            {
                BasementPlayerStorage.Instance.Clear();
            }

            if(BasementTutorialManager.Instance != null)
            {
                BasementTutorialManager.Instance.ClearPowerFTUEStep();
            }

            // ftueManager has to have arrived through its provider listener, since it is used here
            // without a check.
            ftueManager.Reset("basement");
            ftueManager.SetFinished(false, "basement");
        }

        private void AtNodeClosed(NavigationChannel.AutoClose e)
        {
            // Matches the sender by simple type name, and clears resetTower first so one popup
            // close triggers one transition.
            if(e.sender.GetType().Name == typeof(DrabeLia.DashboardEventPopupScreen).Name && resetTower)
            {
                resetTower = false;

                StartTransitionFromBasement();
            }
        }
    }
}
