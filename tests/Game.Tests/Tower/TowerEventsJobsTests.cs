using System;
using System.IO;
using GameServer;
using Jalbelio.BoardV2;
using Jalbelio.Currencies;
using Jalbelio.DashboardEvents;
using Jalbelio.Events;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.Tower
{
    /// <summary>
    /// The Tower's dashboard events (Detective Magic, Basement, Trick-or-Treat) as the game
    /// server's schedule turns them on.
    /// </summary>
    public class TowerEventsJobsTests
    {
        private DashboardEventsManager events;

        public TowerEventsJobsTests()
        {
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "tower-events-tests-" + Guid.NewGuid().ToString("N")));
            // A fresh server: the saved player and the events of another test must not carry over.
            ServerHost.Stop();
            ServerHost.Start();
        }

        /// <summary>Schedules an event of the bundle, active for the next day.</summary>
        private static void ScheduleEvent(string bundle)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            ServerHost.Current.AddEvent("{\"name\":\"" + bundle + "\",\"slug\":\"" + bundle + "_test\",\"active\":true,\"options\":{\"start_datetime\":" + (now - 3600) +
                ",\"end_datetime\":" + (now + 23 * 3600) + ",\"duration\":24,\"preevent_duration\":0,\"postevent_duration\":0,\"functionality_bundle\":\"" + bundle +
                "\",\"eligible_payer_status\":\"\",\"eligible_platforms\":[\"android\"],\"activeevent_popup\":true}}");
        }

        private void Boot(string game)
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            Player.SceneSetup.Boot(game);
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<DashboardEventsManager>>(this, e => events = e.instance);
        }

        private static int Magic()
        {
            int quantity = -1;
            EventBus.Instance.Publish(new CurrenciesChannel.GetAvailableCurrency<Currency.Magic>(new CurrenciesChannel.UserAvailableCurrency((q, t) => quantity = q)));
            return quantity;
        }

        [Fact]
        public void DetectiveMagicOffersThreeHiddenCardsAndPlaysThePickedOne()
        {
            ScheduleEvent("magic_discover");
            Boot("detective");
            Assert.True(Engine.RunUntil(() => GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.gameStarted && events != null && events.IsEventActive("magic_discover"), 30f));
            int magic = Magic();

            Player.UiInspector.Tap(Player.UiInspector.Find("MHNavManager/NavigationStarter/board_magic_button/DebugMagicButtonLarge"));
            DetectiveMagicModal modal = null;
            Assert.True(Engine.RunUntil(() => (modal = UnityEngine.Object.FindObjectOfType<DetectiveMagicModal>()) != null && modal.cardsButton[0].interactable, 5f));
            var state = GameKlondikeBase.Instance.GetUserBoard().boardController.boardState;
            Card picked = state.GetCard(modal.cardSlots[0].GetComponentInChildren<CardView>().myCard);
            Assert.Equal(Card.Face.Down, picked.face);

            Player.UiInspector.Tap(modal.cardsButton[0].gameObject);
            Assert.True(Engine.RunUntil(() => picked.face == Card.Face.Up, 5f));
            Assert.Equal(magic - 1, Magic());
        }
    }
}
