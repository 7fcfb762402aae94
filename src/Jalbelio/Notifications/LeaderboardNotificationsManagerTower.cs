/*
 * Extends the leaderboard notification manager for tower tournaments by asking for notification
 * permission once enough rounds have been played. When a round start goes past
 * notificationPermissionRoundNumber, permission is requested if it was never asked before. The
 * request is remembered, and on the next resume that follows a pause the result is published. If
 * permission was granted, the leaderboard notification is then scheduled.
 */
using DG.Tweening;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Leaderboard;
using AlraVex;
using Jalbelio.Tower;

namespace Jalbelio.Notifications
{
    public class LeaderboardNotificationsManagerTower : LeaderboardNotificationsManager
    {
        /// <summary>
        /// Set by its provider event. AtTournamentRoundStart casts it to TowerTournamentManager.
        /// </summary>
        BaseTournamentManager tournamentManager;
        /// <summary>
        /// requestedPermission and applicationPaused together mark a permission request followed by
        /// a pause. Both must be true for a resume to report the result.
        /// </summary>
        bool requestedPermission;
        bool applicationPaused;
        /// <summary>
        /// Permission is asked for only after this many rounds: with 5, round 6 is the first that
        /// asks.
        /// </summary>
        public int notificationPermissionRoundNumber = 5;

        public override void AddListners()
        {
            // The base listeners come first and include its own resume handler, so a resume both
            // clears the badge and runs AtApplicationResumed here.
            base.AddListners();

            EventBus.Instance.AddListener<ProviderRequestAsync<BaseTournamentManager>>(this, ev => { tournamentManager = ev.instance; });
            EventBus.Instance.AddListener<NavigationChannelTournament.TournamentRoundStart>(this, AtTournamentRoundStart);
            EventBus.Instance.AddListener<ApplicationChannel.ApplicationPaused>(this, AtApplicationPaused);
            EventBus.Instance.AddListener<ApplicationChannel.ApplicationResumed>(this, AtApplicationResumed);
        }

        void AtApplicationPaused(ApplicationChannel.ApplicationPaused e)
        {
            applicationPaused = true;
        }

        void AtApplicationResumed(ApplicationChannel.ApplicationResumed e)
        {
            if (requestedPermission && applicationPaused)
            {
                // Both flags are cleared before reporting, so the result is published once per
                // request.
                requestedPermission = applicationPaused = false;
                bool permissionGranted = NotificationsProviderManager.Instance.AreNotificationsEnabled();
                EventBus.Instance.Publish(new NotificationsChannel.NotificationPermissionResponse(permissionGranted));
                if (permissionGranted)
                {
                    // With permission granted, the current rank decides straight away whether a
                    // reset notification is scheduled.
                    AtLeaderboardDataUpdate();
                }
            }
        }

        private void AtTournamentRoundStart(NavigationChannelTournament.TournamentRoundStart e)
        {
            // The round number comes from the tower model and must be strictly greater than the
            // threshold.
            int roundNumber = ((TowerTournamentManager)tournamentManager).modelAsTower.GetRoundStarted();
            if (roundNumber > notificationPermissionRoundNumber)
            {
                RequestNotificationPermission();
            }
        }

        void RequestNotificationPermission()
        {
            // Nothing happens for any status other than NotAsked, so later rounds don't ask again
            // once the user has answered.
            if (NotificationsProviderManager.Instance.GetNotificationPermissionStatus() == NotificationPermissionStatus.NotAsked)
            {
                requestedPermission = true;
                NotificationsProviderManager.Instance.RequestNotificationsPermission();
                EventBus.Instance.Publish(new NotificationsChannel.RequestedNotificationsPermission());
                return;
            }
        }

        [System.Obsolete("Uses a random interval, is not reliable", true)]
        void ScheduleLDBLocalNotificationWithDelay(float secondsDelay)
        {
            if (NotificationsProviderManager.Instance.GetNotificationPermissionStatus() != NotificationPermissionStatus.Granted)
            {
                return;
            }

            Sequence sequence = DOTween.Sequence();
            sequence.AppendInterval(secondsDelay);
            sequence.AppendCallback(() =>
            {
                AtLeaderboardDataUpdate();
            });
            sequence.Play();
        }


        /// <summary>
        /// Same logic as the base: schedule from the latest rank when the user is ranked, otherwise
        /// cancel a scheduled reset notification.
        /// </summary>
        protected override void AtLeaderboardDataUpdate()
        {
            if (ldbManager != null && ldbManager.HasRanksFor(ldbTypesManager.GetCurrentLeaderboardType()))
            {
                LeaderboardRanksServerData rank = ldbManager.GetLatestRank(ldbTypesManager.GetCurrentLeaderboardType());
                if (rank.UserIsInLeaderboard())
                {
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
    }
}
