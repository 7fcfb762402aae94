/*
 * Stands in for a real rewarded-ad provider and registers itself through a sticky provider
 * request. The setter methods script the outcome of the next WatchAd. WatchAd publishes
 * WatchStart, waits three seconds on a DOTween timer and then publishes WatchEnd with the scripted
 * result.
 */
namespace Jalbelio.AdsFree
{
    using Base;
    using DG.Tweening;
    using Events;

    using UnityEngine;

    public class RewardedAdProviderMockup : BelriLin, IRewardedAdProvider
    {
        /// <summary>
        /// A fresh mockup reports an ad as available, but a watch of it fails because nextResult
        /// starts false.
        /// </summary>
        private bool nextResult = false;
        private int nextRewardQuantity = 1;
        private bool hasAd = true;

        public RewardedAdProviderMockup()
        {
            EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<IRewardedAdProvider>(this));
        }
        public bool HasAd()
        {
            return hasAd;
        }

        public int GetNextRewardQuantity()
        {
            return nextRewardQuantity;
        }

        public void SetNextAdSuccess(int quantity = 1)
        {
            hasAd = true;
            nextResult = true;
            nextRewardQuantity = quantity;
            DebugLog();
        }

        public void SetNextAdFail(int quantity = 0)
        {
            hasAd = true;
            nextResult = false;
            nextRewardQuantity = quantity;
            DebugLog();
        }

        public void SetNoFutureAd()
        {
            hasAd = false;
            DebugLog();
        }

        public void WatchAd()
        {
            // Each watch uses up the ad. HasAd stays false until a setter makes an ad available
            // again.
            hasAd = false;
            EventBus.Instance.Publish(new RewardedAdChannel.WatchStart());

            this.Log("Fake - watched video - wait for it");

            int xxx = 0;
            // Tweens a throwaway int from 0 to 100 over 3 seconds only to act as a timer. The id
            // ties both tweens to this instance's hash code.
            DOTween.To(() => xxx, x => xxx = x, 100, 3.0f).SetId("fake_ads_wait_" + GetHashCode()).OnComplete(() =>
            {
                if (nextResult)
                {
                    this.Log("Fake - watched video ad with success");
                    // Example: after SetNextAdSuccess(3), WatchEnd arrives about 3 seconds later
                    // with result true and quantityReward 3.
                    EventBus.Instance.Publish(new RewardedAdChannel.WatchEnd(result: true, quantityReward: this.nextRewardQuantity));
                }
                else
                {
                    this.Log("Fake - watched video ad with fail - close");
                    EventBus.Instance.Publish(new RewardedAdChannel.WatchEnd(result: false, quantityReward: 0));
                }

                int yyy = 0;
                DOTween.To(() => yyy, x2 => yyy = x2, 100, 3.5f).SetId("fake_ads_wait_" + GetHashCode()).OnComplete(() =>
                {
                }).Play();
            }).Play();
        }

        protected void DebugLog()
        {
        }
    }
}
