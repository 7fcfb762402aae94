/*
 * Keeps the local start and end notifications for dashboard events in step with server event data,
 * session counts and the player's usual login hours, and shows in-game toasts for ended events and
 * event rewards. All work runs from EventBus listeners registered in the constructor. A server
 * refresh cancels and reschedules both notifications for each supported event. A status change
 * cancels the start notification once the event is active and may queue an end toast. A login-time
 * update drops the end notification when sessions exceed the cap, and a completion message raises
 * a reward toast. Scheduling reads timestampManager and loginTimesManager, which are filled
 * asynchronously by provider-request listeners.
 */
using System;
using System.Collections.Generic;
using Jalbelio.Events;
using Jalbelio.Base;
using Jalbelio.Notifications;
using AlraVex;
using Jalbelio.Currencies;
using Jalbelio.UserLoginTimes;
using Jalbelio.ToastNotifications;
using Jalbelio.TimestampManager;

/// <summary>
/// Dashboard events notifications manager. In charge of disabling and enabling notifications for dashboard events
/// </summary>
namespace Jalbelio.DashboardEvents
{
    public class DashboardEventsNotificationsManager : BelriLin
    {
        /// <summary>
        /// Logins allowed per day of event length; multiplied by the event's length in days it
        /// gives the session cap above which the end notification is dropped.
        /// </summary>
        private const int maxLoginsPerDay = 2;
        /// <summary>
        /// Display time given to the ended-event toast built in AtEventStatusChanged.
        /// </summary>
        private const float toastTimeOnScreen = 5f;
        private ITimestampManager timestampManager;
        private DashboardEventsManager eventsManager;
        private UserLoginTimesManager loginTimesManager;
        /// <summary>
        /// Start window, 30 minutes to 24 hours, passed with the event's local start time to
        /// MatchLoginHoursToDate_After.
        /// </summary>
        private TimeSpan eventStartMinimumTimeframe = new TimeSpan(0, 30, 0);
        private TimeSpan eventStartMaximumTimeframe = new TimeSpan(24, 0, 0);
        /// <summary>
        /// End window uses negative spans, 24 hours to 6 hours, passed with the local end time to
        /// MatchLoginHoursToDate_Before.
        /// </summary>
        private TimeSpan eventEndMinimumTimeframe = new TimeSpan(-24, 0, 0);
        private TimeSpan eventEndMaximumTimeframe = new TimeSpan(-6, 0, 0);
        /// <summary>
        /// May be null; every handler that touches a specific event checks it, and IsSuportedEvent
        /// acts as the filter for which bundles get notifications at all.
        /// </summary>
        private DashboardEventsManagerMHModule module;

        /// <summary>
        /// Can currently show dashboard event in game toast
        /// </summary>
        private bool gameStarted;

        public DashboardEventsNotificationsManager()
        {
            // Fetched before any listener is added, so handlers see the module (or null) from
            // their first call.
            module = GetMHModule<DashboardEventsManagerMHModule>();

            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<ITimestampManager>>(this, (e) =>
            {
                // Needed for server-timestamp offsets in the local time conversions and for the
                // current status in AtEventStatusChanged.
                timestampManager = e.instance;
            });
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(this, (e) =>
            {
                // Only the login-times part of the UserManager is kept; it supplies lastLoginTimes
                // for matching notification times to login hours.
                loginTimesManager = e.instance.loginTimesManager;
            });


            AddListeners();
        }

        private void AddListeners()
        {
            EventBus.Instance.AddListener<DashboardEventsChannel.UpdatedEventsFromServer>(this, AtEventsRefresh);
            EventBus.Instance.AddListener<DashboardEventsChannel.EventStatusChanged>(this, AtEventStatusChanged);
            EventBus.Instance.AddListener<DashboardEventsChannel.EventCompletedByUser>(this, AtEventCompleted);

            EventBus.Instance.AddListener<PlayerPropertiesChannel.AfterLoginTimesUpdated>(this, AtLoginTimesChanged);

            EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtGameStarted);
            EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtGameFinished);
        }

        /// <summary>
        /// Refresh handler: for each enabled, supported event it records whether the start and end
        /// ids were already scheduled, cancels both, and reschedules whatever still applies. It
        /// then sends OnlySetNotification only for ids that are newly scheduled and
        /// OnlyCancelNotification only for ids that were scheduled before but not now. As a result,
        /// the channel messages report the net change rather than the cancel-and-reschedule churn.
        /// </summary>
        private void AtEventsRefresh(DashboardEventsChannel.UpdatedEventsFromServer e)
        {
            // Cached for AtEventCompleted and AtLoginTimesChanged, which have no manager of their
            // own in most messages.
            eventsManager = e.manager;

            foreach (DashboardEvent ev in eventsManager.GetEnabledDashboardEvents())
            {

                if (module == null || ev == null || !module.IsSuportedEvent(ev.functionalityBundle))
                {
                    continue;
                }

                // get local notification id to use for each event
                int startId = GetNotificationID(ev, true);
                int endId = GetNotificationID(ev, false);

                // Snapshot taken before the cancels below; afterwards the scheduled list would no
                // longer show these ids.
                bool wasStartScheduled = NotificationsProviderManager.Instance.GetScheduledNotifications().Contains(startId);
                bool wasEndScheduled = NotificationsProviderManager.Instance.GetScheduledNotifications().Contains(endId);

                // Track whether this pass asked for each notification, to compare with the
                // snapshot at the end.
                bool isStartScheduled = false;
                bool isEndScheduled = false;

                // cancel all just in case, new update might have other info
                CancelNotification(ev, true);
                CancelNotification(ev, false);

                // An invalid event gets nothing rescheduled; if it had notifications before, the
                // checks at the end report them as cancelled.
                if (eventsManager.IsEventValid(ev))
                {
                    DashboardEvent.Status evStatus = eventsManager.GetEventStatus(ev);

                    // The start notification only makes sense before the event is running.
                    if (evStatus == DashboardEvent.Status.Inactive || evStatus == DashboardEvent.Status.PreEvent)
                    {
                        SetNotification(ev, true);
                        isStartScheduled = true;

                        if (!wasStartScheduled)
                        {
                            SendOnlySetNotification(startId);
                        }
                    }

                    // dont show notification for post event because we haven't implemented post event messages
                    if (evStatus != DashboardEvent.Status.PostEvent && evStatus != DashboardEvent.Status.Finished)
                    {
                        if (ev.GetSessionCoundDuringActivePeriod() <= GetMaximumNumberOfLogins(ev))
                        {
                            // Events with a completion goal lose the end reminder once the user
                            // has completed them; events without a goal always get it.
                            if (ev.hasEventCompleted)
                            {
                                if (!ev.IsEventCompletedByUser())
                                {
                                    SetNotification(ev, false);
                                    isEndScheduled = true;

                                    if (!wasEndScheduled)
                                    {
                                        SendOnlySetNotification(endId);
                                    }
                                }
                            }
                            else
                            {
                                SetNotification(ev, false);
                                isEndScheduled = true;

                                if (!wasEndScheduled)
                                {
                                    SendOnlySetNotification(endId);
                                }
                            }
                        }
                    }
                }

                // Previously scheduled but not requested in this pass, so report a net cancel.
                if (wasStartScheduled && !isStartScheduled)
                {
                    EventBus.Instance.Publish(new NotificationsChannel.OnlyCancelNotification(startId));
                }

                if (wasEndScheduled && !isEndScheduled)
                {
                    EventBus.Instance.Publish(new NotificationsChannel.OnlyCancelNotification(endId));
                }
            }
        }

        /// <summary>
        /// The status is recomputed from the server timestamp rather than taken from the message.
        /// Once it is Active, the start notification is cancelled and the cancel is always
        /// reported, whether or not it had been scheduled.
        /// </summary>
        private void AtEventStatusChanged(DashboardEventsChannel.EventStatusChanged ev)
        {
            // status changed, cancel unneeded notifications, even though onLogin should have checked that

            if (module == null || ev == null || ev.dashboardEvent == null || !module.IsSuportedEvent(ev.dashboardEvent.functionalityBundle))
            {
                return;
            }

            DashboardEvent.Status evStatus = ev.dashboardEvent.GetCurrentStatus(timestampManager.GetServerTimestamp());
            if (evStatus == DashboardEvent.Status.Active)
            {
                CancelNotification(ev.dashboardEvent, true);
                EventBus.Instance.Publish(new NotificationsChannel.OnlyCancelNotification(GetNotificationID(ev.dashboardEvent, true)));
            }

            // The toast only appears during gameplay and only for the bundles listed in
            // ShouldShowInGameToast.
            if (ShouldShowInGameToast(ev.dashboardEvent, evStatus))
            {

                var toast = new BaseToastNotification()
                {
                    priority = BaseToastNotification.Priority.EventEnded,
                    message = GetToastNotificationText(ev.dashboardEvent.functionalityBundle, false),
                    autoHide = true,
                    hasCloseButton = true,
                    timeOnScreen = toastTimeOnScreen
                };
                EventBus.Instance.Publish(new ToastNotificationsChannel.AddToast(toast));
            }
        }

        /// <summary>
        /// Completion handler: it falls back to the manager carried by the message when no refresh
        /// has cached one yet. The reward is not granted here; the currency update is published
        /// from the toast's showCallback. With autoHide off and timeOnScreen -1, the toast waits
        /// for the close button.
        /// </summary>
        private void AtEventCompleted(DashboardEventsChannel.EventCompletedByUser ev)
        {
            if(eventsManager == null)
            {
                eventsManager = ev.manager;
            }

            if (eventsManager != null && ev.dashboardEvent != null)
            {
                
                // Debug completions replace this value with 3 below, so a mock event grants a
                // reward even if the manager has none for it.
                int reward = eventsManager.GetRewardForEvent(ev.dashboardEvent);

                if(ev.fromDebugOptions)
                {
                    // HACK to test it improvised
                    reward = 3;
                }

                // A zero or negative reward, or an event without hasRewardNotification, produces
                // no toast and no currency update from this handler.
                if (reward > 0)
                {
                    if (ev.dashboardEvent.hasRewardNotification)
                    {
                        CurrencyName currencyName = eventsManager.GetRewardTypeForEvent(ev.dashboardEvent);
                        string currencyLabel = Currency.GetCurrencyLabel(currencyName, false);

                        var toast = new RewardToastNotification()
                        {
                            priority = BaseToastNotification.Priority.ChallengeEventReward,
                            message = GetEventRewardToastNotificationText(ev.dashboardEvent.functionalityBundle, reward, currencyLabel),
                            autoHide = false,
                            hasCloseButton = true,
                            timeOnScreen = -1,
                            showCallback = delegate (UnityEngine.GameObject toastObject)
                            {
                                EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyByName(currencyName, reward, CurrencyUpdateSource.EventReward));
                            },
                            rewardAmount = reward,
                            rewardName = currencyName,
                            rewardSource = CurrencyUpdateSource.EventReward
                        };
                        EventBus.Instance.Publish(new ToastNotificationsChannel.AddToast(toast));
                    }
                    // else, event has no reward notification
                }

            }
        }

        /// <summary>
        /// AtLoginTimesChanged - used for updating notifications every time login times change
        /// </summary>
        /// <param name="e"></param>
        private void AtLoginTimesChanged(PlayerPropertiesChannel.AfterLoginTimesUpdated e)
        {
            // cancel previous end notifications
            if (eventsManager != null)
            {
                DashboardEvent ev = eventsManager.GetActiveEvent();

                if (ev != null)
                {
                    // Only the end notification is dropped, and only while the active event is
                    // Active and over the session cap; the start notification is left alone.
                    if (module != null &&
                        eventsManager.GetActiveEventStatus() == DashboardEvent.Status.Active &&
                        module.IsSuportedEvent(ev.functionalityBundle) &&
                        ev.GetSessionCoundDuringActivePeriod() > GetMaximumNumberOfLogins(ev))
                    {
                        CancelNotification(ev, false);
                        EventBus.Instance.Publish(new NotificationsChannel.OnlyCancelNotification(GetNotificationID(ev, false)));
                    } // END IF
                }

            }
        }

        /// <summary>
        /// The id depends only on the bundle and start/end, so two events of the same bundle share
        /// notification ids.
        /// </summary>
        private int GetNotificationID(DashboardEvent dashboardEvent, bool start)
        {
            return NotificationsIDs.GetDashboardEventNotificationId(dashboardEvent.functionalityBundle, start);
        }

        /// <summary>
        /// Unsupported or null events are left untouched, so notifications scheduled elsewhere
        /// under the same id survive.
        /// </summary>
        private void CancelNotification(DashboardEvent ev, bool start)
        {
            if (module != null && ev != null && module.IsSuportedEvent(ev.functionalityBundle))
            {
                int id = GetNotificationID(ev, start);
                NotificationsProviderManager.Instance.CancelLocalNotification(id);
            } // END IF
        }

        private DateTime GetEventLocalStartTime(DashboardEvent ev)
        {
            // Server time plus the timestamp manager's offset, converted to a UTC DateTime and
            // shifted by the local UTC difference to get a local clock time.
            int startTimeStamp = ev.startDateTime + timestampManager.GetServerTimestampOffset();

            DateTime startDateLocal = DateTimeUtil.UnixTimeStampToDateTimeUtc(startTimeStamp) + DateTimeUtil.GetUTCDifference();

            Logger.Info("Notification " + ev.slug + " starts at " + startDateLocal.ToString() + " local time!");
            return startDateLocal;
        }

        private DateTime GetEventLocalEndTime(DashboardEvent ev)
        {
            int endTimeStamp = ev.endDateTime + timestampManager.GetServerTimestampOffset();

            DateTime endDateLocal = DateTimeUtil.UnixTimeStampToDateTimeUtc(endTimeStamp) + DateTimeUtil.GetUTCDifference();

            Logger.Info("Notification " + ev.slug + " ends at " + endDateLocal.ToString() + " local time!");

            return endDateLocal;
        }

        private DateTime MatchLoginTimesToEventStartDate(DashboardEvent ev)
        {
            DateTime evStartDate = GetEventLocalStartTime(ev);
            // Picks a date after the event start that matches one of the last login hours, within
            // the 30-minute to 24-hour start window.
            DateTime matchedDate = LeaderboardNotificationsHelper.MatchLoginHoursToDate_After(loginTimesManager.lastLoginTimes.ToArray(), evStartDate, eventStartMinimumTimeframe, eventStartMaximumTimeframe);

            this.Log("login time : " + loginTimesManager.LastLoginTimesString + ", matched start date to " + matchedDate.ToString());

            return matchedDate;
        }

        private DateTime MatchLoginTimesToEventEndDate(DashboardEvent ev)
        {
            DateTime evEndDate = GetEventLocalEndTime(ev);

            // Same matching but before the event end, within the end window of 24 to 6 hours
            // earlier.
            DateTime matchedDate = LeaderboardNotificationsHelper.MatchLoginHoursToDate_Before(loginTimesManager.lastLoginTimes.ToArray(), evEndDate, eventEndMinimumTimeframe, eventEndMaximumTimeframe);

            this.Log("login time : " + loginTimesManager.LastLoginTimesString + ", matched end date to " + matchedDate.ToString());

            return matchedDate;
        }

        /// <summary>
        /// Converts the matched local date to a Unix timestamp and subtracts now to get a delay in
        /// seconds. Example: a target 3600 s ahead gives fireInSec 3600. A target that is already
        /// past only logs a warning, and a delay of 0 is still scheduled. The notification title is
        /// the app name.
        /// </summary>
        private void SetNotification(DashboardEvent ev, bool start)
        {
            if (module != null && ev != null && module.IsSuportedEvent(ev.functionalityBundle))
            {
                int unixTS = 0;
                if (start)
                {
                    unixTS = DateTimeUtil.GetUnixTimestamp(MatchLoginTimesToEventStartDate(ev));
                }
                else
                {
                    unixTS = DateTimeUtil.GetUnixTimestamp(MatchLoginTimesToEventEndDate(ev));
                }


                int fireInSec = unixTS - DateTimeUtil.GetUnixTimestamp(System.DateTime.Now);

                if (fireInSec < 0)
                {
                    Logger.Warn("Can't set notification for " + ev.slug + (start ? "start" : "end") + ". Date is in the past!");
                    return;
                }

                int id = GetNotificationID(ev, start);
                NotificationsProviderManager.Instance.ScheduleLocalNotification(
                    id,
                    ConfigManager.ConfigMain.App_name,
                    GetNotificationText(ev.functionalityBundle, start),
                    fireInSec);
            } // END IF
        }

        /// <summary>
        /// Event length is rounded to whole days with Mathf.RoundToInt. Example: 72 hours gives 3
        /// days and a cap of 6. 12 hours gives 0.5, which rounds to 0, so the cap is 0 and any
        /// counted session drops the end notification.
        /// </summary>
        private int GetMaximumNumberOfLogins(DashboardEvent dashboardEvent)
        {
            return maxLoginsPerDay * UnityEngine.Mathf.RoundToInt(dashboardEvent.eventDurationInHours / 24f);
        }

        /// <summary>
        /// Chooses the start or end key and fills its event_name placeholder with the localized
        /// bundle name.
        /// </summary>
        public static string GetNotificationText(string functionalityBundle, bool isStart)
        {
            string text = isStart ? "EVENT_START_NOTIFICATION" : "EVENT_END_NOTIFICATION";
            return Language.Get(text, new Dictionary<string, string>
            {
                { "event_name", Language.Get(DashboardEventsBundles.GetNameLocalizationKey(functionalityBundle)) },
            });
        }

        /// <summary>
        /// Only end toasts have text; asking for a start toast throws NotSupportedException.
        /// </summary>
        public static string GetToastNotificationText(string functionalityBundle, bool isStart)
        {
            if (isStart)
            {
                throw new NotSupportedException("Start toast notification text is not supported");
            }

            string text = "EVENT_END_TOAST_NOTIFICATION";
            return Language.Get(text, new Dictionary<string, string>
            {
                { "event_name", Language.Get(DashboardEventsBundles.GetNameLocalizationKey(functionalityBundle)) },
            });
        }

        /// <summary>
        /// Fills number, currency and event_name placeholders; the currency label comes already
        /// localized from the caller.
        /// </summary>
        public static string GetEventRewardToastNotificationText(string functionalityBundle, int reward, string currency)
        {
            string text = "EVENT_REWARD_NOTIFICATION";
            return Language.Get(text, new Dictionary<string, string>
            {
                { "number", reward.ToString() },
                { "currency", currency },
                { "event_name", Language.Get(DashboardEventsBundles.GetNameLocalizationKey(functionalityBundle)) },
            });
        }

        /// <summary>
        /// Example: win_streak with postEventDurationInHours 0 shows the toast at Finished, and
        /// with a post-event phase it shows it at PostEvent. Any other bundle, or any time outside
        /// a game, gets no toast.
        /// </summary>
        private bool ShouldShowInGameToast(DashboardEvent ev, DashboardEvent.Status activeEventStatus)
        {
            if (!gameStarted)
            {
                return false;
            }

            switch (ev.functionalityBundle)
            {
                case "magic_almighty":
                case "the_elevator":
                case "win_streak":
                    if (ev.postEventDurationInHours == 0)
                    {
                        return activeEventStatus == DashboardEvent.Status.Finished;
                    }
                    else
                    {
                        return activeEventStatus == DashboardEvent.Status.PostEvent;
                    }

                default:
                    return false;
            }
        }

        private void AtGameStarted(GameChannel.StartGame e)
        {
            // Raised between StartGame and BeforeStopGame, which bound the window in which
            // ended-event toasts may appear.
            gameStarted = true;
        }

        private void AtGameFinished(GameChannel.BeforeStopGame e)
        {
            gameStarted = false;
        }

        /// <summary>
        /// Only set messages depend on device notification settings; the cancel messages published
        /// elsewhere are sent regardless.
        /// </summary>
        private void SendOnlySetNotification(int notificationId)
        {
            if (NotificationsProviderManager.Instance.AreNotificationsEnabled())
            {
                EventBus.Instance.Publish(new NotificationsChannel.OnlySetNotification(notificationId));
            }
        }
    }
}
