/*
 * Schedules the general local notifications: a reminder after the FTUE, a daily free reminder on
 * game start, and a reminder after a tournament cooldown. Start reads the module, converts its
 * minute settings to seconds, counts app starts, attaches listeners and asks for notification
 * permission. If the module is off, the GameObject is deactivated and none of that runs. Each
 * schedule goes through a coroutine that first cancels the same id, so a new notification replaces
 * the pending one. Resume clears the app badge.
 */
using Jalbelio.Base;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Framework.FTUE;
using AlraVex;
using System.Collections;
using System.Collections.Generic;
using Jalbelio.Events;

namespace Jalbelio.Notifications
{
    public class NotificationsManager : LanmeLia
    {
        /// <summary>
        /// Same key as LeaderboardNotificationsManager, so the two managers share first-time
        /// registration.
        /// </summary>
        private const string userRegisterPermissionPPKey = "userRegisterNotificationPermission";
        string notificationTitle;
        TournamentManagerMHModule tournamentModule;
        LocalNotificationsMHModule notificationsModule;

        readonly string APP_START_COUNTER_KEY = "APP_START_COUNTER";
        /// <summary>
        /// Delays are in seconds. They stay -1 until Start fills them from the module, which
        /// happens only when the module is enabled.
        /// </summary>
        int COOLDOWN_NOTIFICATION_DELAY = -1;
        int FTUE_NOTIFICATION_DELAY = -1;
        int DAILY_FREE_NOTIFICATION_DELAY = -1;


        private new void Start()
        {
            base.Start();

            bool notificationsModuleEnabled = CheckIfEnabled();
            if (notificationsModuleEnabled)
            {
                tournamentModule = GetMHModule<TournamentManagerMHModule>();

                // The app name is the title of every notification this class schedules.
                notificationTitle = ConfigManager.ConfigMain.App_name;

                // Minutes are converted to seconds: an after_cooldown_minutes of 30 gives 1800.
                COOLDOWN_NOTIFICATION_DELAY = notificationsModule.after_cooldown_minutes.AsInt * 60;
                FTUE_NOTIFICATION_DELAY = notificationsModule.after_ftue_minutes.AsInt * 60;
                DAILY_FREE_NOTIFICATION_DELAY = notificationsModule.after_free_magic_minutes.AsInt * 60;

                IncreaseAppStartCounter();
                AttachListeners();

                // Runs after AttachListeners, and only on a start where the key is absent.
                if (!MHPlayerPrefs.HasKey(userRegisterPermissionPPKey))
                {
                   NewUserRegister();
                }

                NotificationsProviderManager.Instance.LogLocalNotifications();
                // Permission is requested on every start while the module is enabled.
                NotificationsProviderManager.Instance.RequestNotificationsPermission();
            }
        }

        /// <summary>
        /// Reads the module again on each call, so handlers see its current enabled value. A
        /// disabled result also deactivates the GameObject.
        /// </summary>
        protected bool CheckIfEnabled()
        {
            notificationsModule = GetMHModule<LocalNotificationsMHModule>();
            if (notificationsModule == null || notificationsModule.enabled.AsBool == false)
            {
                gameObject.SetActive(false);
                return false;
            }

            return true;
        }

        private void AttachListeners()
        {
            EventBus.Instance.AddListener<ProviderRequestAsync<IFtueStorage>>(this, AtFtueManager);
            EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);

            EventBus.Instance.AddListener<NotificationsChannel.ScheduleNotification>(this, AtScheduleNotificationEvent);
            EventBus.Instance.AddListener<NotificationsChannel.CancelNotification>(this, AtCancelNotificationEvent);
            EventBus.Instance.AddListener<ApplicationChannel.ApplicationResumed>(this, AtApplicationResumed);

            EventBus.Instance.AddListener<TournamentChannel.CooldownFinished>(this, (ev =>
            {
                ScheduleCooldownNotification();
            }));
        }


        /// <summary>
        /// Step 1 of the "main" flow schedules the FTUE reminder. A finished flow cancels it on any
        /// start after the first, since GetAppStartCounter above 1 means at least the second
        /// counted start.
        /// </summary>
        void AtFtueManager(ProviderRequestAsync<IFtueStorage> ev)
        {
            if (ev.instance.GetStepFor("main") == 1)
            {
                ScheduleFTUENotification();
            }

            else if (ev.instance.HasFinished("main") && GetAppStartCounter() > 1)
            {
                StartCoroutine(CancelNotification((int)NotificationsIDs.FTUE));
            }
        }

        /// <summary>
        /// The daily free reminder is scheduled again at each game start, replacing the previous
        /// one.
        /// </summary>
        void AtStartGame(GameChannel.StartGame e)
        {
            if (CheckIfEnabled())
            {
                ScheduleDailyFreeNotification();
            }
        }

        /// <summary>
        /// Tournament and Debug types are handled here; other types are ignored.
        /// </summary>
        void AtScheduleNotificationEvent(NotificationsChannel.ScheduleNotification ev)
        {
            if (!CheckIfEnabled()) return;

            if (ev.notificationType == NotificationType.Tournament)
            {
                ScheduleCooldownNotification();
            }

            if (ev.notificationType == NotificationType.Debug)
            {
                ScheduleDebugNotification();
            }
        }

        void AtCancelNotificationEvent(NotificationsChannel.CancelNotification e)
        {
            // Only Tournament cancels are handled, and they map to the cooldown id.
            if (e.notificationType == NotificationType.Tournament)
            {
                StartCoroutine(CancelNotification((int)NotificationsIDs.COOLDOWN));
                return;
            }
        }

        void AtApplicationResumed(ApplicationChannel.ApplicationResumed e)
        {
            NotificationsProviderManager.Instance.ResetNotificationsBadge();
        }



        /// <summary>
        /// Waits for the cancel coroutine of the same id, then two more frames, before setting the
        /// badge to 1 and scheduling with the delay in seconds.
        /// </summary>
        IEnumerator ScheduleNotification(int id, string title, string textBody, int delay)
        {
            yield return StartCoroutine(CancelNotification(id));
            yield return null; //Delay So we process the cancelation before the trying register a new one.
            yield return null; //Delay So we process the cancelation before the trying register a new one.

            int badges = 1;
            NotificationsProviderManager.Instance.SetNotificationsBadgeNumber(badges);
            NotificationsProviderManager.Instance.ScheduleLocalNotification(id, title, textBody, delay);
            yield return null;
            yield return null;
        }


        private void ScheduleCooldownNotification()
        {
            // Needs both the tournament module and its cooldown switch; otherwise no cooldown
            // reminder is set.
            if (tournamentModule != null && tournamentModule.cooldown_enabled.AsBool)
            {
                // The app name is inserted into the localized text through the application_name
                // placeholder.
                string text = Language.Get("COOLDOWN_RESET_NOTIFICATION", new Dictionary<string, string> { { "application_name", ConfigManager.ConfigMain.App_name } });
                StartCoroutine(ScheduleNotification((int)NotificationsIDs.COOLDOWN, notificationTitle, text, COOLDOWN_NOTIFICATION_DELAY));
            }


        }

        private void ScheduleDailyFreeNotification()
        {
            string text = Language.Get("DAILY_FREE_NOTIFICATION", new Dictionary<string, string> { { "application_name", ConfigManager.ConfigMain.App_name } });
            StartCoroutine(ScheduleNotification((int)NotificationsIDs.DAILY_FREE, notificationTitle, text, DAILY_FREE_NOTIFICATION_DELAY));
        }

        private void ScheduleFTUENotification()
        {
            string text = Language.Get("FTUE_NOTIFICATION", new Dictionary<string, string> { { "application_name", ConfigManager.ConfigMain.App_name } });
            StartCoroutine(ScheduleNotification((int)NotificationsIDs.FTUE, notificationTitle, text, FTUE_NOTIFICATION_DELAY));
        }

        private void ScheduleDebugNotification()
        {
            string text = ConfigManager.ConfigMain.App_name + " is waiting for you! Come back for a round of Solitaire!";
            // Uses the FTUE id with a 5-second delay, so it replaces any pending FTUE reminder.
            int delay = 5;
            StartCoroutine(ScheduleNotification((int)NotificationsIDs.FTUE, notificationTitle, text, delay));
        }

        /// <summary>
        /// ScheduleNotification yields on this coroutine, so its new schedule always comes after
        /// this cancel.
        /// </summary>
        IEnumerator CancelNotification(int notificationId)
        {
            yield return null; //Make sure all awakes and starts have been called;
            yield return null; //Make sure all awakes and starts have been called;
            yield return null; //Make sure all awakes and starts have been called;
            NotificationsProviderManager.Instance.CancelLocalNotification(notificationId);
        }
        
        /// <summary>
        /// Counts up to 5 and then stops. Starting from 0, the first start stores 1 and the second
        /// stores 2, which is all that the comparison against 1 needs.
        /// </summary>
        public void IncreaseAppStartCounter()
        {
            int appStartCounter = GetAppStartCounter();
            if (appStartCounter < 5)
            {
                MHPlayerPrefs.SetPref(APP_START_COUNTER_KEY, appStartCounter + 1);
            }
        }

        int GetAppStartCounter()
        {
            int appStartCounter = MHPlayerPrefs.GetPref(APP_START_COUNTER_KEY, 0);
            return appStartCounter;
        }

        /// <summary>
        /// Publishes NotificationPermissionGrantedAtRegister when notifications are already
        /// enabled, then stores true so later starts skip this.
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
    }
}
