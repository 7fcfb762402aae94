/*
 * Drives Tower and Bistro dashboard events through their UI. Boot gives each test a fresh data
 * directory and server and adds one event for a bundle and start offset. It then boots the game
 * and captures the events manager and the user through sticky provider requests. Helpers read UI
 * text by hierarchy path, close the event popup before a round, and win a round by publishing the
 * board's finished-game event and waiting for a new board. The tests check the popup and label
 * timers, a start reminder for a later event, a speed-climb reward paid once, and the cross-promo
 * floors and multiplier.
 */
using System;
using System.IO;
using System.Linq;
using GameServer;
using Jalbelio.Currencies;
using Jalbelio.DashboardEvents;
using Jalbelio.Events;
using Jalbelio.Tower;
using Player;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.DashboardEvents
{
    /// <summary>
    /// Tower's dashboard events from the game-server stand-in's schedule: the popup and label with
    /// the event's timer, and the challenges counted on won rounds.
    /// </summary>
    public class TowerDashboardEventsJobsTests : IDisposable
    {
        // The server's scores, events and clock must not reach the next test.
        public void Dispose()
        {
            ServerHost.Stop();
        }

        DashboardEventsManager events;
        AlraVex.Player user;
        /// <summary>
        /// This is the sum of currency updates whose source is an event reward, so other rewards
        /// paid for the same rounds are left out.
        /// </summary>
        int eventRewards;

        /// <summary>
        /// startsIn is in seconds from now to the event's start. The default of -3600 makes the
        /// event already running, and a positive value schedules it for later.
        /// </summary>
        void Boot(string game, string bundle, long startsIn = -3600)
        {
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "tower-events-tests-" + Guid.NewGuid().ToString("N")));
            ServerHost.Stop();
            ServerHost.Start();
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // The end is 22.5 hours from now, so with the default start the popup's remaining time
            // begins with "22h".
            ServerHost.Current.AddEvent("{\"name\":\"Test event\",\"slug\":\"" + bundle + "_test\",\"active\":true,\"options\":{\"start_datetime\":" + (now + startsIn) +
                ",\"end_datetime\":" + (now + 22 * 3600 + 1800) + ",\"duration\":24,\"preevent_duration\":0,\"postevent_duration\":0,\"functionality_bundle\":\"" + bundle + "\",\"has_event_completed\":true," +
                "\"eligible_payer_status\":\"\",\"eligible_platforms\":[\"android\"],\"event_title_label\":true,\"challenge_label\":true,\"activeevent_popup\":true,\"completeevent_popup\":true}}");
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            // The game name picks the scene, and the listeners below capture the manager and the
            // user's player once they are provided.
            SceneSetup.Boot(game);
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<DashboardEventsManager>>(this, e => events = e.instance);
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<AlraVex.UserManager>>(this, e => user = e.instance.userPlayer);
        }

        /// <summary>
        /// These are hierarchy paths that UiInspector.Find resolves. The popup and label paths are
        /// reused with a suffix for each child.
        /// </summary>
        const string Popup = "MHNavManager/CanvasModal/modal_dashboard_event_popup/modal_base(Clone)/";
        const string Label = "MHNavManager/CanvasScreen/game_modal/modal_base(Clone)/Content/GameModal(Clone)/EventLabel/slot_event_title/ChallengeEventTitleLabel/";

        static string Text(string path)
        {
            return UiInspector.Find(path).GetComponent<UnityEngine.UI.Text>().text;
        }

        /// <summary>Closes the event's popup when it shows, then waits for the round to start.</summary>
        void StartARound()
        {
            // A round may open with the popup or go straight to the label, so either one counts as
            // ready within 30 seconds.
            Assert.True(Engine.RunUntil(() => UiInspector.Find(Popup + "Content/DashboardEventPopupModal(Clone)") != null || UiInspector.Find(Label + "ProgressText") != null, 30f));
            if (UiInspector.Find(Popup + "CloseModalButton") != null)
            {
                // The popup gets a second of running before its close button is tapped.
                Engine.Run(1f);
                UiInspector.Tap(UiInspector.Find(Popup + "CloseModalButton"));
            }
            // After the popup closes, the label's progress text must appear within 10 seconds.
            Assert.True(Engine.RunUntil(() => UiInspector.Find(Label + "ProgressText") != null, 10f));
        }

        void WinARound()
        {
            var board = GameKlondikeBase.Instance.GetUserBoard();
            board.myBus.Publish(new BoardChannel.UserFinishedGame(user, false, false, ResultType.Won));
            // A round is over once a different user board exists, which tells the next round apart
            // from the finished one.
            Assert.True(Engine.RunUntil(() => GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.GetUserBoard() != board, 30f));
        }

        [Fact]
        public void AnEventsPopupAndLabelShowItsTimer()
        {
            Boot("tower", "speed_climber");
            Assert.True(Engine.RunUntil(() => UiInspector.Find(Popup + "Content/DashboardEventPopupModal(Clone)") != null, 30f));
            Assert.StartsWith("Speed Climber ends in 22h", Text(Popup + "Content/DashboardEventPopupModal(Clone)/EventPanel/EventSlot/active_speed_climber_popup/EventTimer"));
            StartARound();
            Assert.Equal("0 / 5 rounds", Text(Label + "ProgressText"));
            // Only the leading part of the label's timer is compared, because seconds pass while
            // the test runs.
            Assert.StartsWith("9m 5", Text(Label + "TimerText"));
            // The slot's IN animation shows the label; away past its timer, OUT takes it down.
            var slot = UiInspector.Find(Label).transform.parent.GetComponent<UnityEngine.CanvasGroup>();
            Assert.Equal(1f, slot.alpha);
            // Going to the background for 1000 seconds takes the app past the label's timer. On
            // return, the label must be gone and the slot fully transparent within five seconds.
            Engine.Background(1000f);
            Assert.True(Engine.RunUntil(() => UiInspector.Find(Label) == null && slot.alpha == 0f, 5f));
        }

        /// <summary>An event with no pre-event that starts later gets its start reminder.</summary>
        [Fact]
        public void AnEventStartingLaterGetsItsStartReminder()
        {
            Boot("tower", "speed_climber", 3600);
            // The test expects the id asked for with true to appear among the scheduled
            // notifications within 30 seconds.
            int start = Jalbelio.Notifications.NotificationsIDs.GetDashboardEventNotificationId("speed_climber", true);
            Assert.True(Engine.RunUntil(() => Jalbelio.Notifications.NotificationsProviderManager.Instance.GetScheduledNotifications().Contains(start), 30f));
        }

        [Fact]
        public void ASpeedClimbIsCountedAndItsRewardPaidOnce()
        {
            Boot("tower", "speed_climber");
            StartARound();
            // The event's reward, apart from what else the rounds pay (achievements).
            EventBus.Instance.AddListener<CurrenciesChannel.UpdateCurrencyByName>(this, e => eventRewards += e.updateSource == CurrencyUpdateSource.EventReward ? e.quantity : 0);
            for (int i = 0; i < 5; i++)
            {
                // The first round was started before the reward listener was added. Each later
                // round needs its popup handled again.
                if (i > 0) StartARound();
                // Progress reads i / 5 before each win, going from "0 / 5" up to "4 / 5".
                Assert.Equal(i + " / 5 rounds", Text(Label + "ProgressText"));
                WinARound();
            }
            Engine.Run(1f);
            Assert.True(events.GetActiveEvent().IsEventCompletedByUser());
            // Five wins must pay exactly one unit through event rewards.
            Assert.Equal(1, eventRewards);
        }
    

        /// <summary>
        /// Both games run the same check, each with its own cross-promo bundle.
        /// </summary>
        [Theory]
        [InlineData("tower", "xpromo_challenge_tow_bis")]
        [InlineData("bistro", "xpromo_challenge_bis_tow")]
        public void ACrossPromoChallengesWonRoundBuildsTheEventsFloorAndTheChallengePaysItsMultiplier(string game, string bundle)
        {
            Boot(game, bundle);
            Assert.True(Engine.RunUntil(() => UiInspector.Find(Popup + "Content/DashboardEventPopupModal(Clone)") != null, 30f));
            // The popup's subtitle starts from 0 of 20 floors before any round is played.
            Assert.Equal("Build 20 floors to complete the challenge: 0 / 20", Text(Popup + "Content/DashboardEventPopupModal(Clone)/EventPanel/EventSlot/active_" + bundle + "_popup/SubTitle"));
            StartARound();
            Assert.Equal("0 / 20 floors", Text(Label + "ProgressText"));
            PlayerStorageTowerBase storage = null;
            // As elsewhere in these tests, the sticky request is answered while the listener is
            // added, so storage is set before it is read.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>>(this, e => storage = e.instance);
            int before = storage.ScoreMultiplier;
            // This is the round number before the win. The floor the win builds is expected to be
            // round + 1.
            int round = storage.RoundCurrent;
            // A won round while the event is on builds the next floor of the event's collections.
            WinARound();
            // Single requires exactly one laid-out floor with that number, and fails on zero or on
            // several.
            TowerFloorVM floor = UnityEngine.Object.FindObjectsOfType<TowerFloorVM>().Single(f => f.blueprintLayout != null && f.floorNumber == round + 1);
            Assert.Equal("XpromoCollection", floor.blueprintCollection.Slug);
            Assert.Equal("XpromoArchitectureCollection", floor.blueprintArchitectureCollection.Slug);
            // The rest of the module's twenty rounds to win, as the rounds' ends publish them.
            for (int i = 1; i < 20; i++)
            {
                // Rounds 2 to 20, nineteen in all, are published as round ends rather than played
                // on the board.
                EventBus.Instance.Publish(new GameChannel.BeforeStopGame(new RoundResult(ResultType.Won, 100)));
            }
            Engine.Run(1f);
            Assert.True(events.GetActiveEvent().IsEventCompletedByUser());
            // The challenge pays the module's ten multiplier points.
            Assert.Equal(before + 10, storage.ScoreMultiplier);
        }
}
}
