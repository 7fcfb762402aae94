/*
 * Shows the first page of the scraps upgrade modal. It displays the scraps earned for the current
 * score, pays them into the player's balance once the page has faded in, and then lets the player
 * claim and move on. Init fetches the basement storage, registers a listener, attaches the balance
 * slot and sets the reward text. FadeInAnimationFinished then either starts the payout or enables
 * the claim button straight away. The storage's scrapsPayedOut flag is shared state: it blocks a
 * second payout and tells the reward text and the balance display whether a payout is still
 * pending.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Events;
using DG.Tweening;

namespace Jalbelio.Tower.Basement
{
    public class BasementScrapsUpgradeModalPage_First : BasementUpgradeModalPage_First
    {
        public Text scrapsRewardText;
        public CanvasGroup scrapsBalanceHolder;

        /// <summary>
        /// Seconds waited before the payout callback runs; together with payoutAnimationDuration
        /// the claim button stays locked for 0.5 + 1.5 = 2.0 seconds.
        /// </summary>
        protected const float payoutStartDelay = 0.5f;
        protected const float payoutAnimationDuration = 1.5f;

        protected BasementPlayerStorage basementstorage;
        protected PlayerStorageTowerBase towerStorage;

        public override void Init(BasementUpgradeModal modalParent)
        {
            base.Init(modalParent);

            // Must be assigned before the three calls below, since the reward text and the balance
            // slot callback both read it.
            basementstorage = BasementPlayerStorage.Instance;

            AttachListeners();
            AttachScrapsBalance();
            SetScrapsRewardText();
        }

        public override void FadeOut()
        {
            // The generator is reparented first so that its local move to Vector3.zero ends at the
            // container's origin. The move, the scale and the reward text fade all begin at
            // generatorAnimationDelay and last one second, and the page is only reported finished
            // when the whole sequence completes.
            generator.transform.SetParent(generatorContainer);
            AnimationHelper.StartAllAnimationsInChildren(floorReachedText.gameObject, "FADE_OUT");

            Sequence sequence = DOTween.Sequence();

            sequence.AppendInterval(generatorAnimationDelay);
            sequence.Append(generator.DOLocalMove(Vector3.zero, 1.0f, true));
            sequence.Insert(generatorAnimationDelay, generator.DOScale(generatorAnimationFinalScale, 1.0f));
            sequence.Insert(generatorAnimationDelay, scrapsRewardText.DOFade(0.0f, 1.0f));
            sequence.OnComplete(() =>
            {
                FadeOutAnimationFinished();
            });
            sequence.Play();

            claimRewardButton.interactable = false;
            AnimationHelper.DoButtonFadeOutAnimation(claimRewardButton.gameObject, 0.5f);
        }

        public override void FadeInAnimationFinished()
        {
            if (HasScrapsForScore())
            {
                claimRewardButton.interactable = false;
                PayoutScrapsForScore();
            }
            else
            {
                claimRewardButton.interactable = true;
            }
        }

        protected bool HasScrapsForScore()
        {
            // True only when storage exists, the current score maps to a positive scraps reward,
            // and that reward has not been paid yet.
            return basementstorage != null && basementstorage.GetScrapsForScore(basementstorage.score) > 0 && !basementstorage.scrapsPayedOut;
        }

        protected void AttachListeners()
        {
            if (towerStorage == null)
            {
                EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>>(this, e => {
                    towerStorage = (e.instance as PlayerStorageTowerBase);
                });
            }
        }

        protected void AttachScrapsBalance()
        {
            EventBus.Instance.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab(
                "BasementInventory",
                "ScrapsBalance",
                "basement_scraps_balance_slot",
                (GameObject go) =>
                {
                    ScrapsBalance balanceText = go.GetComponent<ScrapsBalance>();

                    // Passes whether the payout is still pending: true before the payout, false
                    // after it.
                    balanceText.Init(!basementstorage.scrapsPayedOut);
                },
                scrapsBalanceHolder.gameObject, true));
        }

        protected void SetScrapsRewardText()
        {
            int rewardScraps = 0;

            if (HasScrapsForScore())
            {
                rewardScraps = basementstorage.GetScrapsForScore(basementstorage.score);
            }

            // rewardScraps stays 0 once the reward has been paid, so revisiting the page shows a
            // zero reward.
            scrapsRewardText.text = BasementLocalizations.GetScrapsStartOverText(rewardScraps);
        }

        protected void PayoutScrapsForScore()
        {
            Sequence sequence = DOTween.Sequence();

            sequence.AppendInterval(payoutStartDelay);
            sequence.AppendCallback(() =>
            {
                // The prepare event goes out before storage changes and the play event after them,
                // so listeners can observe the balance both before and after the reward is added.
                // Setting scrapsPayedOut first keeps HasScrapsForScore false from here on.
                EventBus.Instance.Publish<BasementChannel.PrepareForScrapsPayoutAnimation>(new BasementChannel.PrepareForScrapsPayoutAnimation());

                //Update PlayerStorage and communicate changes to slot sets for animations
                basementstorage.scrapsPayedOut = true;
                basementstorage.scraps += basementstorage.GetScrapsForScore(basementstorage.score);

                EventBus.Instance.Publish<BasementChannel.PlayScrapsPayoutAnimation>(new BasementChannel.PlayScrapsPayoutAnimation());
            });
            sequence.AppendInterval(payoutAnimationDuration);
            sequence.OnComplete(() =>
            {
                claimRewardButton.interactable = true;
            });
            sequence.Play();
        }

        private void OnDestroy()
        {
            EventBus.Instance.RemoveAllListeners(this);
        }
    }
}
