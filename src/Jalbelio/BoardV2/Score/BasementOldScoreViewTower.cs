/*
 * Shows the tower score in scoreText, reading ScoreCurrentCache from a PlayerStorageTowerBase that
 * arrives through an event-bus provider request, not from the score event itself. Start-game and
 * score-update events refresh the text only once that storage has arrived, and clicking opens the
 * basement transition popup as a modal.
 */
using Jalbelio.BoardV2;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Navigation;
using static Jalbelio.Navigation.Manager;
using Jalbelio.Tower;
using Jalbelio.Tower.Basement;
using Jalbelio.Utils;

namespace Jalbelio.BoardV2.Score
{
    public class BasementOldScoreViewTower : ScoreView
    {
        PlayerStorageTowerBase towerStorage = null;

        protected override void AddListeners()
        {
            myBoard.myBus.AddListener<BoardV2Channel.ScoreUpdateEvent>(this, AtScoreUpdateEvent);
            EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtStopGame);
            EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, AtResumeGame);
            EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
            // Until this provider event delivers the storage, both handlers leave the text
            // unchanged.
            EventBus.Instance.AddListener<ProviderRequestAsync<PlayerStorageTowerBase>>(this, (e) => towerStorage = e.instance);
        }

        protected override void AtStartGame(GameChannel.StartGame e)
        {
            if (towerStorage != null)
                scoreText.text = towerStorage.ScoreCurrentCache.GetFormattedNumberLocalized(Jalbelio.Utils.FormattingUtils.EN_US);
        }

        protected override void AtScoreUpdateEvent(BoardV2Channel.ScoreUpdateEvent e)
        {
            if(towerStorage != null)
                scoreText.text = towerStorage.ScoreCurrentCache.GetFormattedNumberLocalized(Jalbelio.Utils.FormattingUtils.EN_US);
        }

        public void OnScoreClick()
        {
            EventBus.Instance.Publish(new NavigationChannel.Open(new BasementNavigationChannel.TransitionPopup(ScreenType.Modal), true));
        }
    }
}
