/*
 * Fills one tower leaderboard rank row (rank, score, name, rewards, crown, background and avatar)
 * from the base class's current row. When the row's modal order changes it shows the pre-animation
 * values, and otherwise the post-animation ones. Init registers provider listeners that fill the
 * leaderboard and dashboard events manager fields, and attaches the avatar prefab. Until those
 * listeners run, the event checks treat the manager as absent. The UpdateXWithDataAfterAnim
 * overrides then write the final rank, points and rewards, pulsing the user's texts.
 */
using UnityEngine;
using UnityEngine.UI;
using AlraVex;
using DG.Tweening;
using Jalbelio.Events;
using Jalbelio.DashboardEvents;
using Jalbelio.Base;
using Jalbelio.Utils;

namespace Jalbelio.Leaderboard
{
    public class TowerLeaderboardRankRowViewModel : LeaderboardRankRowViewModel
    {
        public Text rankText;
        public Text scoreText;
        public Text playerNameText;

        public Image backgroundImage;
        /// <summary>
        /// Opponent rows on a landmark row show this image in place of backgroundImage; user rows
        /// always hide it.
        /// </summary>
        public Image backgroundImageFirstPlace; // Landmark background

        /// <summary>
        /// Shown only when the visible rank is 1. UpdateWithRow null-checks it, but the
        /// after-animation updates call it directly, so they need it assigned.
        /// </summary>
        public GameObject crownHolder;
        public ParticleSystem particleAnimation;

        /// <summary>
        /// singleRewardContainer and multipleRewardsContainer are toggled as a pair, so exactly one
        /// of them is active after a reward update.
        /// </summary>
        public GameObject singleRewardContainer;
        public Text singleRewardText;
        public Image singleRewardIcon;

        public GameObject multipleRewardsContainer;
        public Text firstRewardText;
        public Image firstRewardIcon;
        public Text secondRewardText;
        public Image secondRewardIcon;

        /// <summary>
        /// magicSprite always goes on the primary reward icon; multiplierSprite goes on the second
        /// icon only while the multiboost event is active.
        /// </summary>
        public Sprite magicSprite;
        public Sprite multiplierSprite;


        // Internal members
        protected bool landmarkRow = false;

        /// <summary>
        /// Stays null until the provider listener in Init runs; the reward helpers treat null as
        /// "no event".
        /// </summary>
        protected DashboardEventsManager dashboardEventsManager;
        protected TowerLeaderboardRewardsMHModule towRewardsMHModule;


        /// <summary>
        /// The pulse scales a text to 1.3 over 0.375 s (half of 0.75) and loops twice as a yoyo, so
        /// it grows and returns in 0.75 s total.
        /// </summary>
        protected float textAnimationScaleTo = 1.3f;
        protected float textAnimationDuration = .75f;


        /// <summary>
        /// The module is fetched synchronously, while ldb and dashboardEventsManager arrive through
        /// listeners. The avatar field is set when the prefab setup callback runs.
        /// </summary>
        protected override void Init()
        {
            // get the TOW rewards module
            towRewardsMHModule = LanmeLia.GetMHModule<TowerLeaderboardRewardsMHModule>();


            // Get the leaderboard and the dashboard events manager from the provider
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<LeaderboardBase>>(this, e =>
            {
                ldb = e.instance;
            });

            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<DashboardEventsManager>>(this, ev =>
            {
                dashboardEventsManager = ev.instance;
            });


            // prep the avatar for the rank row
            EventBus.Instance.Publish(
                new SlotChannel.AttachPrefab("Avatar", "Avatar", // prefab slot
                                             "slot_ldb_rank_avatar", // prefab type id
                                             new SlotChannel.CustomModalSetup((GameObject go) =>
                                             {
                                                 // get a reference to the avatar view
                                                 avatar = go.GetComponent<BaseAvatarView>();
                                             }),
                                             gameObject, true));
        }

        /// <summary>
        /// Set this in the leaderboard controller, when the leaderboard starts and before the rows are spawned.
        /// </summary>
        /// <param name="isLandmarkRow"></param>
        public void SetLandmarkRow(bool isLandmarkRow)
        {
            // Must be set before UpdateWithRow, because that method reads it to pick the
            // background and the avatar landmark UI.
            landmarkRow = isLandmarkRow;
        }

        /// <summary>
        /// Does nothing without a row. Text and reward values are picked by comparing the row's
        /// modal order before and after the animation.
        /// </summary>
        protected override void UpdateWithRow()
        {
            if (myRow == null)
            {
                return;
            }

            if (playerNameText != null)
            {
                playerNameText.text = myRow.name;
            }

            // Example: order 5 before and 3 after means the row will move, so rank, points and
            // rewards show the before values. The after values come later through
            // UpdateWithDataAfterAnim.
            if (myRow.orderInModalBeforeAnim != myRow.orderInModalAfterAnim)
            {
                // Take values for anim started
                rankText.text = myRow.visibleRankBeforeAnim.ToString();
                scoreText.text = FormattingUtils.GetFormattedNumberLocalized(myRow.visiblePointsBeforeAnim);

                SetRewardsBeforeAnimation();

                if (crownHolder != null)
                {
                    if (myRow.visibleRankBeforeAnim == 1)
                    {
                        crownHolder.SetActive(true);
                    }
                    else
                    {
                        crownHolder.SetActive(false);
                    }
                }
            }
            else
            {
                // Take values for anim end
                rankText.text = myRow.visibleRankAfterAnim.ToString();
                scoreText.text = FormattingUtils.GetFormattedNumberLocalized(myRow.visiblePointsAfterAnim);

                SetRewardsAfterAnimation();

                if (crownHolder != null)
                {
                    if (myRow.visibleRankAfterAnim == 1)
                    {
                        crownHolder.SetActive(true);
                    }
                    else
                    {
                        crownHolder.SetActive(false);
                    }
                }
            }

            // Fill up in accordance to the row configuration
            if (myRow.isUser)
            {
                // User rows never use the first-place background, whatever landmarkRow says.
                backgroundImageFirstPlace.enabled = false;
                backgroundImage.sprite = backgroundForUser;

                // send the player model info to the avatar generator
                EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(this, ev =>
                {
                    // The cast throws InvalidCastException unless the attached avatar prefab
                    // carries a TowerAvatarView.
                    TowerAvatarView avatarView = (TowerAvatarView)avatar;
                    avatarView.AttachModel(ev.instance.userPlayer);
                    avatarView.SetLandmarkUI(false);

                    if (playerNameText != null)
                    {
                        playerNameText.text = ev.instance.userPlayer.GetFirstName();
                    }
				});
            }
            else
            {
                backgroundImage.sprite = backgroundForOpponent;

                // On a landmark row the two backgrounds swap, so exactly one is enabled.
                backgroundImage.enabled = !landmarkRow;
                backgroundImageFirstPlace.enabled = landmarkRow;

                // send the opponent info to the avatar generator

                TowerAvatarView avatarView = (TowerAvatarView)avatar;
                avatarView.AttachModel(myRow.GetDummyPlayer());
                // The avatar landmark UI appears only on a landmark row of a
                // DailyCILLeaderboardManager whose type is not HOF; every other case clears it.
                if (ldb is DailyCILLeaderboardManager)
                {
                    DailyCILLeaderboardManager ldbManager = (DailyCILLeaderboardManager)ldb;
                    if (!LeaderboardTypes.IsHOFType(ldbManager.GetLdbType()))
                    {
                        avatarView.SetLandmarkUI(landmarkRow);
                    }
                    else
                    {
                        avatarView.SetLandmarkUI(false);
                    }
                }
                else
                {
                    avatarView.SetLandmarkUI(false);
                }
            }
        }

        /// <summary>
        /// Example: multiboost active, secondary reward 2, visible amount 5 gives "5" with the
        /// magic icon plus "2" with the multiplier icon. With no multiboost, or a secondary reward
        /// of 0 or less, it shows "5x" with the magic icon only.
        /// </summary>
        protected virtual void SetRewardsBeforeAnimation()
        {
            int extraRewardAmount = GetSecondaryRewardForRank(myRow.visibleRankBeforeAnim);
            if (!IsMultiboostEventActive() || extraRewardAmount <= 0)
            {
                singleRewardContainer.SetActive(true);
                multipleRewardsContainer.SetActive(false);
                singleRewardText.text = myRow.visibleRewardAmountBeforeAnim.ToString() + "x";
                SetSpriteForImage(magicSprite, singleRewardIcon);
            }
            else
            {
                singleRewardContainer.SetActive(false);
                multipleRewardsContainer.SetActive(true);
                firstRewardText.text = myRow.visibleRewardAmountBeforeAnim.ToString();
                SetSpriteForImage(magicSprite, firstRewardIcon);
                secondRewardText.text = extraRewardAmount.ToString();
                SetSecondaryRewardIcon();
            }
        }

        protected virtual void SetRewardsAfterAnimation()
        {
            int extraRewardAmount = GetSecondaryRewardForRank(myRow.visibleRankAfterAnim);
            if (!IsMultiboostEventActive() || extraRewardAmount <= 0)
            {
                singleRewardContainer.SetActive(true);
                multipleRewardsContainer.SetActive(false);
                singleRewardText.text = myRow.visibleRewardAmountAfterAnim.ToString() + "x";
                SetSpriteForImage(magicSprite, singleRewardIcon);
            }
            else
            {
                singleRewardContainer.SetActive(false);
                multipleRewardsContainer.SetActive(true);
                firstRewardText.text = myRow.visibleRewardAmountAfterAnim.ToString();
                SetSpriteForImage(magicSprite, firstRewardIcon);
                secondRewardText.text = extraRewardAmount.ToString();
                SetSecondaryRewardIcon();
            }
        }

        /// <summary>
        /// A missing manager counts as inactive.
        /// </summary>
        private bool IsMultiboostEventActive()
        {
            bool isMultiboostEventActive = false;
            if (dashboardEventsManager != null && dashboardEventsManager.IsEventActive("multiboost"))
            {
                isMultiboostEventActive = true;
            }
            return isMultiboostEventActive;
        }

        /// <summary>
        /// Returns 0 when there is no active event. If the module or the manager is null it logs an
        /// error naming only the module, then returns 0.
        /// </summary>
        protected virtual int GetSecondaryRewardForRank(int rank)
        {
            if (towRewardsMHModule != null && dashboardEventsManager != null)
            {
                DashboardEvent activeEvent = dashboardEventsManager.GetActiveEvent();
                if (activeEvent != null)
                {
                    return towRewardsMHModule.GetSecondaryRewardAmountForRank(rank, activeEvent.functionalityBundle);
                }
                return 0;
            }
            else
            {
                Debug.LogError("TowerLeaderboardRewardsMHModule is NULL");
                return 0;
            }
        }

        protected virtual void SetSecondaryRewardIcon()
        {
            if (dashboardEventsManager == null)
                return;

            Sprite sprite = null;

            // Determine the sprite to use
            if (dashboardEventsManager.IsEventActive("multiboost"))
            {
                sprite = multiplierSprite;
            }

            // Set the icon only if there is a valid sprite
            if (sprite != null)
            {
                SetSpriteForImage(sprite, secondRewardIcon);
            }
        }

        private void SetSpriteForImage(Sprite sprite, Image image)
        {
            image.sprite = sprite;
            // Resizes the image to the sprite's own pixel size, so icon layout follows the sprite
            // chosen.
            image.SetNativeSize();
        }

        /// <summary>
        /// Writes rank and rewards using the after values; the crown toggle repeats the one done
        /// inside UpdateRankWithDataAfterAnim.
        /// </summary>
        public override void UpdateWithDataAfterAnim()
        {
            if (myRow == null)
            {
                return;
            }

            UpdateRankWithDataAfterAnim();
            SetRewardsAfterAnimation();
            if (myRow.visibleRankAfterAnim == 1)
            {
                crownHolder.SetActive(true);
            }
            else
            {
                crownHolder.SetActive(false);
            }
        }

        public override void UpdateRankWithDataAfterAnim()
        {
            if (myRow == null)
            {
                return;
            }

            // Only the user's rank text pulses; other rows just change value.
            rankText.text = myRow.visibleRankAfterAnim.ToString();

            if (myRow.isUser)
            {
                rankText.rectTransform.DOScale(textAnimationScaleTo, textAnimationDuration / 2)
                    .SetLoops(2, LoopType.Yoyo);
            }

            // The "as" cast gives null for other leaderboard types, which then falls to the
            // landmark-off branch. The hard cast of avatar still throws if it is not a
            // TowerAvatarView.
            DailyCILLeaderboardManager ldbManager = ldb as DailyCILLeaderboardManager;
            TowerAvatarView node = (TowerAvatarView)avatar;
            if (myRow.visibleRankAfterAnim == 1)
            {
                crownHolder.SetActive(true);
            }
            else
            {
                crownHolder.SetActive(false);
            } 
            // Same landmark rule as UpdateWithRow: on only for a non-user landmark row of a
            // non-HOF DailyCIL leaderboard.
            if (landmarkRow)
            {
                if (!myRow.isUser 
                    && ldbManager != null 
                    && !LeaderboardTypes.IsHOFType(ldbManager.GetLdbType()))
                {
                    node.SetLandmarkUI(true);
                }
                else
                {
                    node.SetLandmarkUI(false);
                }
            }
            else
            {
                node.SetLandmarkUI(false);
            }
        }

        public override void UpdatePointsWithDataAfterAnim()
        {
            if (myRow == null)
            {
                // Unlike the other update methods, a missing row here is logged as an error before
                // returning.
                Logger.Error("myRow is null when trying to update points in leaderboard animation!");
                return;
            }

            scoreText.text = FormattingUtils.GetFormattedNumberLocalized(myRow.visiblePointsAfterAnim);

            if (myRow.isUser)
            {
                scoreText.rectTransform.DOScale(textAnimationScaleTo, textAnimationDuration / 2)
                    .SetLoops(2, LoopType.Yoyo);
            }
        }
    }
}
