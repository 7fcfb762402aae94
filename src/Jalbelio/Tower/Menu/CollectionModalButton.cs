/*
 * Wires the achievements button in the collection menu and plays its FTUE highlight. Init
 * subscribes for FTUE storage and builds a throttled click that ends the highlight and opens the
 * achievements modal. It then shows the button and calls PlayAnimation.
 */
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Framework.FTUE;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Navigation;
using Jalbelio.Analytics;

namespace Jalbelio.Tower.Menu
{
    public class CollectionModalButton : LanmeLia
    {
        private IFtueStorage ftueStorage;
        private ThrottleCallback achBtnClick;

        private bool achievementsButtonAnimationPlaying = false;

        public void Init()
        {
            EventBus.Instance.AddListener<ProviderRequestAsync<IFtueStorage>>(this, (ProviderRequestAsync<IFtueStorage> ev) =>
            {
                ftueStorage = ev.instance;
            });

            achBtnClick = new ThrottleCallback(() =>
            {
                if (achievementsButtonAnimationPlaying)
                {
                    achievementsButtonAnimationPlaying = false;
                    AnimationHelper.StartAllAnimationsInChildren(gameObject, "Stop");
                    EventBus.Instance.Publish(new FtueChannel.FtueStepComplete("collection"));
                }
                OpenAchievements();
            }, "profileMenuAchButtonClick");
            var achButton = GetComponentInChildren<Button>() as Button;
            achButton.onClick.AddListener(() => { achBtnClick.Trigger(); });
            gameObject.SetActive(true);

            PlayAnimation(true);
        }

        private void PlayAnimation(bool withDelay)
        {
            achievementsButtonAnimationPlaying = false;
            float delay = 0.5f;
            if (!withDelay)
            {
                delay = 0;
            }

            // Only runs at achievements step 4, which ExtendedMenuButton sets when it plays its
            // highlight. If storage has not been provided by the time Init calls this, nothing
            // plays.
            if (ftueStorage != null && ftueStorage.GetStepFor("achievements") == 4)
            {
                // Set before the delay elapses, so a click during the delay still stops the
                // animation and completes the collection step.
                achievementsButtonAnimationPlaying = true;

                Sequence seq = DOTween.Sequence();
                // With withDelay true the callback waits 0.5 before running; with false it runs
                // with no wait. The callback moves the step to 5 and marks achievements finished,
                // so later calls no longer match step 4.
                seq.AppendInterval(delay);
                seq.AppendCallback(() =>
                {
                    ftueStorage.SetStepFor(5, "achievements");
                    ftueStorage.SetFinished(true, "achievements");
                    AnimationHelper.StartAllAnimationsInChildren(gameObject, "StartButtonAnimation");
                });
                seq.Play();
            }
        }

        private void OpenAchievements()
        {
            EventBus.Instance.Publish(new NavigationChannel.Open(new SinglePlayerNavigationChannel.AchievementScreen(Jalbelio.Navigation.Manager.ScreenType.Modal)));
        }
    }
}
