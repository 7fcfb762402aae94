/*
 * Base for cross-promo dashboard event managers. It counts the player's wins during a cross-promo
 * event, marks the event complete once enough wins are reached, tracks which transition screens
 * have been seen, and opens the promoted app or its store page. The win count lives in a field
 * mirrored to player prefs, while storage keys, required wins, reward and app identifiers come
 * from subclass overrides. The constructor wires listeners for the events manager, game stop and
 * device flag resets. The game-stop handler then drives both the win count and the transition
 * flags, one step per finished game.
 */
using Jalbelio.Base;
using Jalbelio.CIL;
using Jalbelio.Events;

namespace Jalbelio.DashboardEvents
{
    public partial class CrossPromoDashboardEventManagerBase : BelriLin, IDashboardEventInternalManager
    {
        /// <summary>
        /// The placement name becomes the utm_campaign value of the store referral, so renaming a
        /// member changes the tracked campaign.
        /// </summary>
        public enum Placement
        {
            XPROMO_EVENT_MENU_WIN,
            XPROMO_EVENT_POPUP_WIN,
            XPROMO_EVENT_MENU_LOSE,
            XPROMO_EVENT_POPUP_LOSE,
            XPROMO_EVENT_LAYOUT
        }

        private DashboardEventsManager eventsManager;

        /// <summary>
        /// Loaded from storage when listeners are added, and written back while it stays below the
        /// required count.
        /// </summary>
        private int numberOfWins;

        private bool listenersAdded;

        public CrossPromoDashboardEventManagerBase()
        {
            if (!listenersAdded)
            {
                listenersAdded = true;
                AddListeners();
                // The slug check acts only if the events manager and an active event are already
                // available here. A stored slug that differs from the active event's slug wipes
                // the count and all transition flags.
                CheckIfDifferentSlugToResetValues();
            }
        }

        public void AddListeners()
        {
            // Progress from an earlier session is restored before any game-stop event can
            // increment it.
            numberOfWins = GetWinsFromStorage();
            EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<DashboardEventsManager>>(this, delegate (Jalbelio.Events.StickyChannel.ProviderRequestAsync<DashboardEventsManager> ev)
            {
                eventsManager = ev.instance;
            });
            EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, delegate (GameChannel.BeforeStopGame e)
            {
                DashboardEvent activeEvent = eventsManager.GetActiveEvent();
                bool isXpromoEvent = activeEvent != null && DashboardEventsBundles.IsXpromoEvent(activeEvent.functionalityBundle);
                if (isXpromoEvent)
                {
                    // A win counts only when the result is any kind of win, the user hasn't
                    // completed the event and the event is still active. Example: with 3 required
                    // and 2 stored, one more win makes 3, which publishes the completion. The
                    // stored count stays 2, because only the below-threshold branch saves.
                    if (e.gameResult != null && e.gameResult.IsAnyWin() && !activeEvent.IsEventCompletedByUser() && eventsManager.IsEventActive(activeEvent.functionalityBundle))
                    {
                        numberOfWins++;
                        if (numberOfWins >= GetRequiredProgress())
                        {
                            EventBus.Instance.Publish(new DashboardEventsChannel.SetEventCompleteStatus(activeEvent.slug, true));
                            Logger.Info("Event complete - show toast and pay reward!");
                        }
                        else
                        {
                            SaveWinsOnStorage(numberOfWins);
                            if (activeEvent != null)
                            {
                                SaveCurrentEventSlugOnStorage(activeEvent.slug);
                            }
                        }
                    }

                    // Transition flags advance one step per finished game, in a fixed order. The
                    // first stop marks the user as started, and a later one marks the transition
                    // into the event as seen. After completion, the pre-transition flag and then
                    // the transition-out flag are set on successive stops.
                    if (eventsManager.IsEventActive(activeEvent.functionalityBundle))
                    {
                        if (!activeEvent.GetUserStartedEvent())
                        {
                            activeEvent.SetUserStartedEvent(true);
                        }
                        else if (!GetHasSeenTransitionToEvent())
                        {
                            SetHasSeenTransitionToEvent(true);
                        }

                        if (activeEvent.IsEventCompletedByUser())
                        {
                            if (!GetHasSeenPreTransitionFromEvent())
                            {
                                SetHasSeenPreTransitionFromEvent(true);
                            }
                            else if (!GetHasSeenTransitionFromEvent())
                            {
                                SetHasSeenTransitionFromEvent(true);
                            }
                        }
                    }
                    else if (eventsManager.IsEventInPost(activeEvent.functionalityBundle))
                    {
                        if (!GetHasSeenTransitionToEvent())
                        {
                            SetHasSeenTransitionToEvent(true);
                        }

                        if (!GetHasSeenPreTransitionFromEvent())
                        {
                            SetHasSeenPreTransitionFromEvent(true);
                        }
                        else if (!GetHasSeenTransitionFromEvent())
                        {
                            SetHasSeenTransitionFromEvent(true);
                        }
                    }
                }
            });
            EventBus.Instance.AddListener<CilEventChannel.ResetDeviceFlags>(this, delegate (CilEventChannel.ResetDeviceFlags ev)
            {
                // Only an identity switch clears progress; other device flag resets leave it
                // alone.
                if (ev.isFromIdentitySwitch)
                {
                    ResetValues(fullReset: true);
                }
            });
        }

        public void RemoveListeners()
        {
            EventBus.Instance.RemoveAllListeners(this);
            listenersAdded = false;
        }

        public void DebugCompleteEventByUser()
        {
            DashboardEvent activeEvent = eventsManager.GetActiveEvent();
            // Values are reset before the completion is published, so the count and flags restart
            // from zero.
            ResetValues();
            if (activeEvent != null && DashboardEventsBundles.IsXpromoEvent(activeEvent.functionalityBundle) && !activeEvent.IsEventCompletedByUser())
            {
                EventBus.Instance.Publish(new DashboardEventsChannel.SetEventCompleteStatus(activeEvent.slug, true));
            }
        }

        public void DebugDoPoogress(int wins)
        {
            // Adds to the in-memory count and saves it without comparing against the required
            // count, so completion happens only on the next qualifying win.
            numberOfWins += wins;
            SaveWinsOnStorage(numberOfWins);
        }

        public int GetCurrentProgress()
        {
            return numberOfWins;
        }

        public virtual string GetManagerEventBundle()
        {
            return string.Empty;
        }

        private void CheckIfDifferentSlugToResetValues()
        {
            if (eventsManager != null && eventsManager.GetActiveEvent() != null)
            {
                string slugFromManager = eventsManager.GetActiveEvent().slug;
                string lastStorageSlug = GetLastEventSlugFromStorage();
                if (slugFromManager != lastStorageSlug)
                {
                    ResetValues(fullReset: true);
                }
            }
        }

        /// <summary>
        /// Every call clears the in-memory and stored count, the stored slug and all three
        /// transition flags, whatever the argument.
        /// </summary>
        private void ResetValues(bool fullReset = false)
        {
            numberOfWins = 0;
            SaveWinsOnStorage(0);
            SaveCurrentEventSlugOnStorage(string.Empty);
            SetHasSeenTransitionToEvent(false);
            SetHasSeenPreTransitionFromEvent(false);
            SetHasSeenTransitionFromEvent(false);
        }

        private void SaveWinsOnStorage(int numberOfWins)
        {
            MHPlayerPrefs.SetPref(GetCrossPromoEventWinsKey(), numberOfWins);
        }

        private int GetWinsFromStorage()
        {
            return MHPlayerPrefs.GetPref(GetCrossPromoEventWinsKey(), 0);
        }

        private void SaveCurrentEventSlugOnStorage(string eventSlug)
        {
            MHPlayerPrefs.SetPref(GetCrossPromoEventSlugKey(), eventSlug);
        }

        private string GetLastEventSlugFromStorage()
        {
            return MHPlayerPrefs.GetPref(GetCrossPromoEventSlugKey(), string.Empty);
        }

        public bool GetHasSeenTransitionToEvent()
        {
            // Each seen flag defaults to false when unset, so after a reset every transition reads
            // as unseen.
            return MHPlayerPrefs.GetPref(GetTransitionToEventKey(), false);
        }

        private void SetHasSeenTransitionToEvent(bool hasSeenTransitionTo)
        {
            MHPlayerPrefs.SetPref(GetTransitionToEventKey(), hasSeenTransitionTo);
        }

        public bool GetHasSeenTransitionFromEvent()
        {
            return MHPlayerPrefs.GetPref(GetTransitionFromEventKey(), false);
        }

        private void SetHasSeenTransitionFromEvent(bool hasSeenTransitionFrom)
        {
            MHPlayerPrefs.SetPref(GetTransitionFromEventKey(), hasSeenTransitionFrom);
        }

        public bool GetHasSeenPreTransitionFromEvent()
        {
            return MHPlayerPrefs.GetPref(GetPreTransitionFromEventKey(), false);
        }

        private void SetHasSeenPreTransitionFromEvent(bool hasSeenPreTransitionFrom)
        {
            MHPlayerPrefs.SetPref(GetPreTransitionFromEventKey(), hasSeenPreTransitionFrom);
        }

        protected void OpenAppInternal(string bundleId, string iOSAppId, string appUrl, Placement placement)
        {
            string refferal = GetRefferal(placement);
            OpenAppInternal(bundleId, iOSAppId, appUrl, refferal);
        }

        protected string GetRefferal(Placement placement)
        {
            // Example: placement XPROMO_EVENT_MENU_LOSE with bundle identifier B gives
            // "utm_campaign=XPROMO_EVENT_MENU_LOSE&utm_source=B". EscapeDataString then turns =
            // and & into %3D and %26, so the whole string is carried as a single escaped value.
            string str = "utm_campaign=" + placement;
            str += $"&utm_source={ConfigManager.ConfigMain.Bundle_identifier}";
            return System.Uri.EscapeDataString(str);
        }

        private void OpenAppInternal(string bundleId, string iOSAppId, string appUrl, string refferal)
        {
            // An installed app is opened directly; otherwise its store page opens with the
            // referral attached.
            bool appOnDevice = CrossPromo.BannerNativeHelper.CheckApplicationOnDevice(bundleId, iOSAppId);
            if (appOnDevice)
            {
                CrossPromo.BannerNativeHelper.OpenApplicationOnDevice(bundleId);
            }
            else
            {
                CrossPromo.BannerNativeHelper.OpenApplicationStorePage(bundleId, iOSAppId, appUrl, refferal);
            }
        }
    }
}
