/*
 * Fills one row of the tournament leaderboard: rank, formatted score, a single reward icon with
 * its amount, user-or-opponent styling and an avatar. Init stores the leaderboard from its
 * provider and attaches the avatar prefab. UpdateWithRow then fills the row from myRow, using
 * pre-animation values while the row's order changes and final values otherwise.
 * UpdateWithDataAfterAnim and UpdateRankWithDataAfterAnim later switch the row to its final values
 * and pulse the rank text on the user's row. Reward lookups read ldb, so the provider listener in
 * Init must have assigned it before any rewards method runs.
 */
using DG.Tweening;
using AlraVex;
using Jalbelio.Currencies;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.Leaderboard
{
    public class LeaderboardTournamentRankRowViewModel : TowerLeaderboardRankRowViewModel
    {
        public GameObject backgroundMeT;
        public GameObject backgroundOpponentT;

        public GameObject meRibbonBackT;
        public GameObject meRibbonFrontT;

        public GameObject singleRewardMagicGO;
        public Text singleRewardMagicText;

        public GameObject singleRewardPiggyBankGO;
        public Text singleRewardPiggyBankText;

        protected override void Init()
        {
            // ldb is the source of the reward amount and currency used by SetRewardsForRank.
            EventBus.Instance.AddListener<ProviderRequestAsync<LeaderboardBase>>(this,
                (e) => { ldb = e.instance; }
            );

            EventBus.Instance.Publish(
                new SlotChannel.AttachPrefab(
                    "Avatar", "Avatar", "slot_ldb_rank_avatar",
                    new SlotChannel.CustomModalSetup((go) => { avatar = go.GetComponent<BaseAvatarView>(); }),
                        gameObject, true
                )
            );
        }

        protected override void UpdateWithRow()
        {
            // Always true, so each comparison with it below has the same result as isUser itself.
            bool nullString = true;

            if (myRow == null)
                return;

            // For example, a row ordered 5 before the animation and 3 after shows its old rank,
            // points and reward so they can be animated to the final ones. With equal orders the
            // final values are shown at once.
            if (myRow.orderInModalBeforeAnim != myRow.orderInModalAfterAnim)
            {
                rankText.text = myRow.visibleRankBeforeAnim.ToString();
                // Points are always formatted with the EN_US setting.
                scoreText.text = FormattingUtils.GetFormattedNumberLocalized(myRow.visiblePointsBeforeAnim, FormattingUtils.EN_US);
                SetRewardsBeforeAnimation();
            }
            else
            {
                rankText.text = myRow.visibleRankAfterAnim.ToString();
                scoreText.text = FormattingUtils.GetFormattedNumberLocalized(myRow.visiblePointsAfterAnim, FormattingUtils.EN_US);
                SetRewardsAfterAnimation();
            }

            backgroundMeT.SetActive(myRow.isUser == nullString);
            backgroundOpponentT.SetActive(!myRow.isUser);

            meRibbonBackT.SetActive(myRow.isUser == nullString);
            meRibbonFrontT.SetActive(myRow.isUser == nullString);

            if (myRow.isUser)
            {
                // The user's row shows the real player from UserManager, attached when the
                // provider answers and only if the avatar slot has been filled.
                EventBus.Instance.AddListener<ProviderRequestAsync<UserManager>>(this, (ev) =>
                {
                    if (avatar != null)
                    {
                        avatar.AttachModel(ev.instance.userPlayer);
                    }
                });
            }
            else if (avatar != null)
            {
                // Opponent rows get a dummy player built from the row data.
                avatar.AttachModel(myRow.GetDummyPlayer());
            }
        }

        protected override void SetRewardsBeforeAnimation()
        {
            SetRewardsForRank(myRow.visibleRankBeforeAnim);
        }

        protected override void SetRewardsAfterAnimation()
        {
            SetRewardsForRank(myRow.visibleRankAfterAnim);
        }

        private void SetRewardsForRank(int rank)
        {
            // For example, a rank whose reward is 50 Magic shows the magic icon with "50 x" and
            // hides the piggy bank icon.
            var currReward = ldb.GetRewardAmountForRank(rank);
            var currName = ldb.GetRewardCurrencyNameForRank(rank);

            switch (currName)
            {
                case CurrencyName.Magic:
                    singleRewardPiggyBankGO.SetActive(false);
                    singleRewardMagicGO.SetActive(true);
                    singleRewardMagicText.text = currReward + " x";
                    break;
                case CurrencyName.PiggyBank:
                    singleRewardMagicGO.SetActive(false);
                    singleRewardPiggyBankGO.SetActive(true);
                    singleRewardPiggyBankText.text = currReward + " x";
                    break;
                default:
                    // Only Magic and PiggyBank are handled; any other currency throws, leaving the
                    // reward icons as they were.
                    throw new UnityException("Unimplemented currency name: " + currName);
            }
        }

        public override void UpdateWithDataAfterAnim()
        {
            if (myRow == null)
                return;

            UpdateRankWithDataAfterAnim();
            // The rank text is updated before the reward icon, and both use the after-animation
            // rank.
            SetRewardsAfterAnimation();
        }

        public override void UpdateRankWithDataAfterAnim()
        {
            if (myRow == null)
                return;

            rankText.text = myRow.visibleRankAfterAnim.ToString();
            if (myRow.isUser)
            {
                // Two yoyo loops grow the text and shrink it back. For example, a duration of 0.8
                // scales up over 0.4 s and back over 0.4 s.
                rankText.rectTransform.DOScale(
                    textAnimationScaleTo, (textAnimationDuration / 2)
                ).SetLoops(2, LoopType.Yoyo);
            }
        }
    }
}
