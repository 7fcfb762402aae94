using System;
using System.IO;
using GameServer;
using Jalbelio.Currencies;
using Jalbelio.DashboardEvents;
using Jalbelio.Events;
using Jalbelio.Framework.Modules;
using Player;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.DashboardEvents
{
    /// <summary>
    /// Dashboard events: the schedule from the game-server stand-in, an active win streak counted
    /// on won rounds and its reward paid once.
    /// </summary>
    public class DashboardEventsJobsTests : IDisposable
    {
        // The server's scores, events and clock must not reach the next test.
        public void Dispose()
        {
            ServerHost.Stop();
        }

        DashboardEventsManager events;

        public DashboardEventsJobsTests()
        {
            // Each test instance gets its own temporary data directory, named with a new GUID, so
            // nothing saved by an earlier test is read back.
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "events-tests-" + Guid.NewGuid().ToString("N")));
            // A fresh server: the device id is the machine's, so another test's saved player would
            // come back through the cloud save.
            ServerHost.Stop();
            ServerHost.Start();
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // The start is an hour in the past and the end is 23 hours ahead, so the event is
            // running now. The test's timer check relies on the roughly 23 hours it has left.
            ServerHost.Current.AddEvent("{\"name\":\"Win streak\",\"slug\":\"win_streak_test\",\"active\":true,\"options\":{\"start_datetime\":" + (now - 3600) +
                ",\"end_datetime\":" + (now + 23 * 3600) + ",\"duration\":24,\"preevent_duration\":0,\"postevent_duration\":0,\"functionality_bundle\":\"win_streak\",\"has_event_completed\":true," +
                "\"eligible_payer_status\":\"\",\"eligible_platforms\":[\"android\"],\"event_title_label\":true,\"activeevent_popup\":true}}");
            bool updated = false;
            SceneSetup.Boot("cha1");
            // Through the sticky provider request the listener receives the manager instance and
            // stores it in events, which the wait below needs.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<DashboardEventsManager>>(this, e => events = e.instance);
            EventBus.Instance.AddListener<DashboardEventsChannel.UpdatedEventsFromServer>(this, e => updated = true);
            // updated is checked first, so GetActiveEvent is called only after the server's events
            // have arrived. RunUntil is given no timeout here.
            Assert.True(Engine.RunUntil(() => updated && events.GetActiveEvent() != null));
        }


        static int Reshuffles()
        {
            int quantity = -1;
            // The currency amount comes back through a callback. The value stays -1 if nothing
            // answers.
            EventBus.Instance.Publish(new CurrenciesChannel.GetAvailableCurrency<Currency.Reshuffle>(new CurrenciesChannel.UserAvailableCurrency((q, t) => quantity = q)));
            return quantity;
        }

        [Fact]
        public void AWinStreakIsCountedAndItsRewardPaidOnce()
        {
            var active = events.GetActiveEvent();
            Assert.Equal("win_streak_test", active.slug);
            // There is a minute of slack below 23 hours for the time spent booting. For example,
            // 82,800 − 60 = 82,740 seconds is the lowest value accepted.
            Assert.InRange(active.GetSecondsUntilNextChange((int)DateTimeOffset.UtcNow.ToUnixTimeSeconds()), 23 * 3600 - 60, 23 * 3600);

            int before = Reshuffles();
            for (int i = 0; i < 10; i++)
            {
                EventBus.Instance.Publish(new GameChannel.BeforeStopGame(new RoundResult(ResultType.Won, 100)));
            }
            // This lets the engine process the ten published rounds before completion and payment
            // are checked.
            Engine.Run(1f);
            Assert.True(active.IsEventCompletedByUser());
            Assert.Equal(before + 1, Reshuffles());

            for (int i = 0; i < 10; i++)
            {
                EventBus.Instance.Publish(new GameChannel.BeforeStopGame(new RoundResult(ResultType.Won, 100)));
            }
            Engine.Run(1f);
            // A second streak on an event already completed must pay nothing more.
            Assert.Equal(before + 1, Reshuffles());
        }
    }
}
