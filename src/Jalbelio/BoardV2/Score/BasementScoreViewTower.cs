/*
 * Shows the tower score during the basement event. A text label holds the event's localized name,
 * and the inherited score text is updated from the board bus. Each update plays a CorrectMove or
 * WrongMove child animation depending on its sign, and clicking the score opens the basement
 * transition popup as a modal screen.
 */
using UnityEngine;
using Jalbelio.Events;
using Jalbelio.Navigation;
using UnityEngine.UI;
using Jalbelio.Tower.Basement;

namespace Jalbelio.BoardV2.Score
{
    public class BasementScoreViewTower : ScoreView
    {
        public Text label;

        // Use this for initialization
        void Start()
        {
            // The handler ignores its argument, so passing null just fills the label once before
            // any language change arrives.
            AtLanguageUpdated(null);
        }

        /// <summary>
        /// Replaces the base subscriptions, so this view has no AnimateBeingBehind red-score
        /// handling.
        /// </summary>
        protected override void AddListeners()
        {
            myBoard.myBus.AddListener<BoardV2Channel.ScoreUpdateEvent>(this, AtScoreUpdateEvent);

            EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtStopGame);
            EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, AtResumeGame);
            EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
            EventBus.Instance.AddListener<GameChannel.LanguageUpdated>(this, AtLanguageUpdated);
        }

        protected override void AtScoreUpdateEvent(BoardV2Channel.ScoreUpdateEvent e)
        {
            SetScoreText(e.score);

            if (e.isPositive() == true)
            {
                AnimationHelper.StartAllAnimationsInChildren(this.gameObject, "CorrectMove");
            }
            else
            {
                AnimationHelper.StartAllAnimationsInChildren(this.gameObject, "WrongMove");
            }
        }

        public void OnScoreClick()
        {
            EventBus.Instance.Publish<NavigationChannel.Open>(new NavigationChannel.Open(new BasementNavigationChannel.TransitionPopup(Navigation.Manager.ScreenType.Modal), true));
        }

        void AtLanguageUpdated(GameChannel.LanguageUpdated e)
        {
            label.text = BasementLocalizations.GetEventName();
        }
    }
}
