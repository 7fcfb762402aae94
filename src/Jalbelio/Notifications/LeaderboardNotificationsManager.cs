/*
 * Schedules and cancels the local notification for the leaderboard reset, which uses the
 * LEADERBOARD_RESET id. On Start it checks the module switch, registers event-bus listeners and
 * publishes itself as a provider. The leaderboard, leaderboard-type and user providers arrive
 * later through those listeners and fill the fields that the scheduling code reads. When a rank
 * update arrives and the user is ranked, a notification is scheduled for the reset time, which can
 * be moved to one of the user's usual login hours. Otherwise an existing reset notification is
 * cancelled. Schedule and cancel requests from the event bus pass the same ranking check, and an
 * app resume clears the badge.
 */
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Leaderboard;
using Jalbelio.Tower;
using Jalbelio.UserLoginTimes;
using AlraVex;
using System.Collections;

namespace Jalbelio.Notifications
{
    public class LeaderboardNotificationsManager : LanmeLia
    {
        /// <summary>
        /// NotificationsManager uses the same key string, so whichever manager runs its first-time
        /// registration first sets it and the other one then skips its own.
        /// </summary>
        private const string userRegisterPermissionPPKey = "userRegisterNotificationPermission";
        /// <summary>
        /// Remote config module. It is null until Start runs, and
        /// ScheduleLeaderboardLocalNotification reads use_last_login_times from it.
        /// </summary>
        private LeaderboardNotificationsMHModule module;
        /// <summary>
        /// Set by the provider listeners in AddListners. The scheduling paths test only ldbManager
        /// for null before using these three fields.
        /// </summary>
        protected LeaderboardBase ldbManager;
        protected ILeaderboardTypes ldbTypesManager;
        protected UserLoginTimesManager loginTimesManager;
        /// <summary>
        /// When true, the title is the configured app name. Otherwise the title is looked up with
        /// notificationTitleKey.
        /// </summary>
        public bool useAppNameAsNotificationTitle;
        public string notificationTitleKey = "DAILY_LDB_RESET_NOTIFICATION_TITLE";
        public string notificationTextKey = "DAILY_LDB_RESET_NOTIFICATION";
        /// <summary>
        /// Guards ScheduleNotification: a request that arrives while another is still in its frame
        /// waits is dropped, not queued.
        /// </summary>
        private bool creatingNotification;

        private new void Start()
        {
            base.Start();

            bool isEnabled = true;
            module = GetMHModule<LeaderboardNotificationsMHModule>();
            // A missing module counts as disabled.
            if (module == null || module.enabled.AsBool == false)
            {
                isEnabled = false;
            }

            // First-time registration runs only while the key is absent, and only when the module
            // is enabled.
            if (isEnabled && !MHPlayerPrefs.HasKey(userRegisterPermissionPPKey))
            {
                NewUserRegister();
            }

            if (isEnabled)
            {
                AddListners();
            }
            else
            {
                // A disabled manager deactivates its GameObject but still publishes itself below,
                // so listeners for this provider still receive the instance.
                gameObject.SetActive(false);
            }

            EventBus.Instance.Publish(new ProviderRequestAsync<LeaderboardNotificationsManager>(this));
        }

        /// <summary>
        /// Virtual so that subclasses can add listeners, and overrides must call base to keep these
        /// subscriptions. Provider events fill the dependency fields, rank updates drive
        /// rescheduling, and schedule and cancel events reach this class through
        /// NotificationsChannel.
        /// </summary>
        public virtual void AddListners()
        {
            EventBus.Instance.AddListener<ProviderRequestAsync<ILeaderboardTypes>>(this, ev => { ldbTypesManager = ev.instance; });
            EventBus.Instance.AddListener<ProviderRequestAsync<LeaderboardBase>>(this, (e =>
            {
                ldbManager = e.instance;
            }));
            EventBus.Instance.AddListener<ProviderRequestAsync<UserManager>>(this, (e =>
            {
                loginTimesManager = e.instance.loginTimesManager;
            }));
            EventBus.Instance.AddListener<LeaderboardChannel.RankUpdate>(this, (e =>
            {
                AtLeaderboardDataUpdate();
            }));
            EventBus.Instance.AddListener<NotificationsChannel.ScheduleNotification>(this, (e =>
            {
                AtScheduleNotification(e.notificationType, e.forcedNotificationDelay);
            }));
            EventBus.Instance.AddListener<NotificationsChannel.CancelNotification>(this, (e =>
            {
                AtCancelNotification(e.notificationType);
            }));
            EventBus.Instance.AddListener<ApplicationChannel.ApplicationResumed>(this, AtApplicationResume);
        }

        /// <summary>
        /// Schedules only when ranks exist for the current leaderboard type and the user is in
        /// them. In every other case (no manager yet, no ranks, user not ranked) it cancels the
        /// reset notification, but only if one is scheduled, so the cancel event is published only
        /// when there was something to cancel.
        /// </summary>
        protected virtual void AtLeaderboardDataUpdate()
        {
            if (ldbManager != null && ldbManager.HasRanksFor(ldbTypesManager.GetCurrentLeaderboardType()))
            {
                LeaderboardRanksServerData rank = ldbManager.GetLatestRank(ldbTypesManager.GetCurrentLeaderboardType());
                if (rank.UserIsInLeaderboard())
                {
                    // The delay is the number of seconds until the leaderboard resets, as reported
                    // by the latest rank.
                    ScheduleLeaderboardLocalNotification(ldbManager.GetLatestRank(ldbTypesManager.GetCurrentLeaderboardType()).GetSecondsUntilReset());
                    return;
                }
            }

            bool scheduledExists = NotificationsProviderManager.Instance.GetScheduledNotifications().Contains((int)NotificationsIDs.LEADERBOARD_RESET);
            if (scheduledExists)
            {
                AtCancelNotification(NotificationType.LeaderboardReset);
            }

        }

        /// <summary>
        /// Without the login-time adjustment, the delay passed on equals secondsUntilReset.
        /// </summary>
        protected void ScheduleLeaderboardLocalNotification(int secondsUntilReset)
        {
            int possibleNotificationTime = secondsUntilReset;

            if (module.use_last_login_times.AsBool)
            {
                // Example: secondsUntilReset of 7200 at local 14:00 gives a target of 16:00, so
                // userTargetResetHour is 16.
                var userTargetLeaderboardReset = System.DateTime.Now.AddSeconds(secondsUntilReset);
                int userTargetResetHour = DateTimeUtil.GetLocalHour(userTargetLeaderboardReset);

                int[] hours = loginTimesManager.lastLoginTimes.ToArray();
                // The reset hour is matched against the user's recorded login hours, with one hour
                // in seconds (3600) as the third argument. The delay then becomes the seconds from
                // now until the chosen hour.
                int closestHour = LeaderboardNotificationsHelper.GetClosestHour(hours, userTargetResetHour, DateTimeUtil.ConvertHoursToSeconds(1));
                possibleNotificationTime = LeaderboardNotificationsHelper.SecondsToDesiredTime(System.DateTime.Now, closestHour);
            }

            // Goes through the coroutine so that the old notification with this id is cancelled
            // before the new one is registered.
            StartCoroutine(ScheduleNotification((int)NotificationsIDs.LEADERBOARD_RESET, GetNotificationTitle(), GetNotificationBody(), possibleNotificationTime));

        }


        /// <summary>
        /// Replaces any notification with the same id. It cancels, waits two frames, sets the badge
        /// to 1 and schedules with the delay in seconds.
        /// </summary>
        IEnumerator ScheduleNotification(int id, string title, string textBody, int delay)
        {

            if (creatingNotification)
            {
                yield break;
            }
            creatingNotification = true;

            // Read before the cancel so that it reflects the state before this call. It decides
            // whether OnlySetNotification is published.
            bool notificationIdAlreadySet = NotificationsProviderManager.Instance.GetScheduledNotifications().Contains(id);
            NotificationsProviderManager.Instance.CancelLocalNotification(id);
            yield return true; //Must wait one frame to process cancel
            yield return true; //Delay So we process the cancelation before the trying register a new one.

            int badges = 1;
            NotificationsProviderManager.Instance.SetNotificationsBadgeNumber(badges);
            NotificationsProviderManager.Instance.ScheduleLocalNotification(id, title, textBody, delay);

            // Only a newly created notification is announced; replacing an existing one publishes
            // nothing.
            if (!notificationIdAlreadySet)
            {
                SendOnlySetNotification(id);
            }

            // The flag stays set for one more frame after scheduling, so requests in that frame
            // are also dropped.
            yield return true;
            creatingNotification = false;
        }

        /// <summary>
        /// Handles Debug and LeaderboardReset, both with the caller's forcedDelay instead of the
        /// reset time. A ScheduleNotification built with the one-argument constructor carries a
        /// delay of 0.
        /// </summary>
        void AtScheduleNotification(NotificationType notificationType, int forcedDelay)
        {
            if (notificationType == NotificationType.Debug)
            {
                NotificationsProviderManager.Instance.SetNotificationsBadgeNumber(1);
                // The fixed id 100 keeps debug notifications separate from the leaderboard id.
                NotificationsProviderManager.Instance.ScheduleLocalNotification(100, "DEBUG: " + GetNotificationTitle(), GetNotificationBody(), forcedDelay);
            }

            if (notificationType == NotificationType.LeaderboardReset)
            {
                // Same ranking check as AtLeaderboardDataUpdate, but it schedules directly,
                // without the coroutine's cancel, its creatingNotification guard or the
                // OnlySetNotification event.
                if (ldbManager != null && ldbManager.HasRanksFor(ldbTypesManager.GetCurrentLeaderboardType()))
                {
                    LeaderboardRanksServerData rank = ldbManager.GetLatestRank(ldbTypesManager.GetCurrentLeaderboardType());
                    if (rank.UserIsInLeaderboard())
                    {
                        NotificationsProviderManager.Instance.SetNotificationsBadgeNumber(1);
                        NotificationsProviderManager.Instance.ScheduleLocalNotification((int)NotificationsIDs.LEADERBOARD_RESET,
                            GetNotificationTitle(), GetNotificationBody(), forcedDelay);
                        return;
                    }
                }

                bool scheduledExists = NotificationsProviderManager.Instance.GetScheduledNotifications().Contains((int)NotificationsIDs.LEADERBOARD_RESET);
                if (scheduledExists)
                {
                    AtCancelNotification(NotificationType.LeaderboardReset);
                }

            }
        }

        /// <summary>
        /// Other notification types are ignored. The cancel is followed by OnlyCancelNotification
        /// with the id, whether or not anything was scheduled.
        /// </summary>
        protected void AtCancelNotification(NotificationType notificationType)
        {
            if (notificationType == NotificationType.LeaderboardReset)
            {
                NotificationsProviderManager.Instance.CancelLocalNotification((int)NotificationsIDs.LEADERBOARD_RESET);
                EventBus.Instance.Publish(new NotificationsChannel.OnlyCancelNotification((int)NotificationsIDs.LEADERBOARD_RESET));
            }
        }

        /// <summary>
        /// The app name is the default title, and the localized key replaces it unless
        /// useAppNameAsNotificationTitle is set.
        /// </summary>
        private string GetNotificationTitle()
        {
            string title = ConfigManager.ConfigMain.App_name;
            if (!useAppNameAsNotificationTitle)
            {
                title = Language.Get(notificationTitleKey);
            }

            return title;
        }

        private string GetNotificationBody()
        {
            string description = Language.Get(notificationTextKey);
            return description;
        }

        /// <summary>
        /// Every resume clears the app badge that scheduling sets to 1.
        /// </summary>
        void AtApplicationResume(ApplicationChannel.ApplicationResumed e)
        {
            NotificationsProviderManager.Instance.ResetNotificationsBadge();
        }

        /// <summary>
        /// Start calls this only when the key is absent. It publishes
        /// NotificationPermissionGrantedAtRegister if notifications are already enabled, then
        /// stores true so later starts don't call it again.
        /// </summary>
        private void NewUserRegister()
        {
            bool userRegisterNotification = MHPlayerPrefs.GetPref(userRegisterPermissionPPKey, false);
            if (!userRegisterNotification && NotificationsProviderManager.Instance.AreNotificationsEnabled())
            {
                EventBus.Instance.Publish(new NotificationsChannel.NotificationPermissionGrantedAtRegister());
            }
            MHPlayerPrefs.SetPref(userRegisterPermissionPPKey, true);
        }

        /// <summary>
        /// Announces a newly set notification only when notifications are enabled for the app.
        /// </summary>
        void SendOnlySetNotification(int notificationId)
        {
            if (NotificationsProviderManager.Instance.AreNotificationsEnabled())
            {
                EventBus.Instance.Publish(new NotificationsChannel.OnlySetNotification(notificationId));
            }
        }
    }
}
