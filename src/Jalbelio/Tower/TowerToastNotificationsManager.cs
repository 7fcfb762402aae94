/*
 * Turns game events into toast notifications: leaderboard resets, unlocked achievements and the
 * achievements tutorial step. Leaderboard, FTUE storage and tournament services arrive through
 * provider events and are cached in fields. Handlers that need these services either check them
 * for null or assume they have already arrived. Leaderboard and currency rewards are granted in
 * the toasts' show callbacks, so a reward is paid when its toast appears rather than when it is
 * queued. An identity switch to any non-local identity stops and clears all toasts.
 */
using Jalbelio.ToastNotifications;
using UnityEngine;
using Jalbelio.Events;
using System;
using Jalbelio.Achievements;
using Jalbelio.Currencies;
using UnityEngine.UI;

namespace Jalbelio.Tower
{
    public class TowerToastNotificationsManager : ToastNotificationsManager
    {
        #region Private_Fields

        private Framework.FTUE.IFtueStorage ftueStorage;
        
        private Leaderboard.ILeaderboardTypes ldbTypesManager;
        private Leaderboard.LeaderboardBase ldbManager;
        private AlraVex.BaseTournamentManager tournamentManager;

        #endregion

        #region Public_Fields
        /// <summary>
        /// Localization keys, looked up through Language.Get when toast messages are built.
        /// </summary>
        public string achivementsFtueKey = "ACHIEVEMENTS_FTUE_TOAST";
        
        public string localizationKeyCollectionItemUnlocked = "COLLECTION_ITEM_UNLOCKED";
        public string localizationRewardReshuffle = "RECEIVE_ONE_RESHUFFLE";
        
        #endregion

        #region Private_Consts
        /// <summary>
        /// Seconds that an auto-hiding achievement toast without a currency reward stays on screen.
        /// </summary>
        private const float achievementTimeOnScreen = 7f;
        #endregion
        
        #region Private_Methods

        protected override void AtStart()
        {
            base.AtStart();
            
            EventBus.Instance.AddListener<Events.StickyChannel.ProviderRequestAsync<Leaderboard.LeaderboardBase>>(this, ev =>
            {
                ldbManager = ev.instance;
            });
            
            EventBus.Instance.AddListener<Events.StickyChannel.ProviderRequestAsync<Leaderboard.ILeaderboardTypes>>(this, ev =>
            {
                ldbTypesManager = ev.instance;
            });

            EventBus.Instance.AddListener<LeaderboardChannel.LeaderboardReset>(this, e =>
            {
                // Resets that move the player to a new leaderboard produce no toast.
                if (!e.movingToNewLeaderboard)
                {
                    ShowLeaderboardResetToastNotification(e.score, e.playerRank, e.reward, e.secondaryReward, e.secondaryRewardType);
                }
            });

            EventBus.Instance.AddListener<Events.StickyChannel.ProviderRequestAsync<Framework.FTUE.IFtueStorage>>(this, ev =>
            {
                ftueStorage = ev.instance;
            });

            EventBus.Instance.AddListener<Events.StickyChannel.ProviderRequestAsync<AlraVex.BaseTournamentManager>>(this, ev =>
            {
                tournamentManager = ev.instance;
            });
            
            EventBus.Instance.AddListener<TowerFloorChannel.LockedItemsShown>(this, e =>
            {
                // Both services must have arrived; until then the event is ignored and the
                // tutorial step is left untouched.
                if (ftueStorage == null || tournamentManager == null)
                {
                    return;
                }

                // Step 2 is advanced to 3 before the toast is queued, so later LockedItemsShown
                // events find step 3 and do not queue the toast again.
                if (ftueStorage.GetStepFor("achievements") == 2)
                {
                    ftueStorage.SetStepFor(3, "achievements", false);
                    ShowFTUEAchievementsToastNotification();
                }
            });
            
            EventBus.Instance.AddListener<CIL.CilEventChannel.IdentitySwitchFinished>(this, AtIdentitySwithcFinished);
        }

        /// <summary>
        /// Extends the base listeners with the achievements handler. The animated subclass
        /// overrides this without calling base and registers the handler itself.
        /// </summary>
        protected override void AddListeners()
        {
            base.AddListeners();
            EventBus.Instance.AddListener<Achievements.AchievementChannel.AchievementsUnlocked>(this, AtAchievementChanged);
        }

        public void ShowFTUEAchievementsToastNotification()
        {
            AddToast(new BaseToastNotification
            {
                priority = BaseToastNotification.Priority.AchievementsFTUE,
                message = Language.Get(achivementsFtueKey),
                autoHide = false,
                hasCloseButton = true,
                timeOnScreen = -1f,
                showCallback = toast =>
                {
                    // Tutorial listeners learn when the toast appears from this event, and when it
                    // closes from the hide callback.
                    EventBus.Instance.Publish(new Achievements.AchievementChannel.AchievementsFTUEToastShown());
                },
                hideCallback = (closedByUserOrTimedOut, toastActiveValue) =>
                {
                    EventBus.Instance.Publish(new Achievements.AchievementChannel.AchievementsFTUEToastClosed());
                }
            });
        }
        
        public void ShowLeaderboardResetToastNotification(long lastScore, int lastRank, int lastReward, int lastSecondaryReward, string lastSecondaryRewardType)
        {
            // The message needs the leaderboard manager when the toast is queued. The show
            // callback grants both rewards and then clears the stored reward through the
            // leaderboard and leaderboard-type services, which it uses without null checks.
            AddToast(new RewardToastNotification
            {
                priority = BaseToastNotification.Priority.LeaderboardReset,
                message = GetLastResultText(lastScore, lastRank, lastReward, lastSecondaryReward, lastSecondaryRewardType),
                autoHide = false,
                hasCloseButton = true,
                timeOnScreen = -1f,
                showCallback = toast =>
                {
                    EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic>(lastReward, CurrencyUpdateSource.LeaderboardReward, null));
                    EventBus.Instance.Publish(new CurrenciesChannel.UpdateCustomCurrency(lastSecondaryReward, lastSecondaryRewardType, CurrencyUpdateSource.LeaderboardReward, null));
                    ldbManager.ClearLastVersionReward(ldbTypesManager.GetCurrentLeaderboardType());
                },
                rank = lastRank,
                rewardAmount = lastReward,
                rewardName = CurrencyName.Magic,
                rewardSource = CurrencyUpdateSource.LeaderboardReward,
                secondaryRewardAmount = lastSecondaryReward,
                secondaryRewardName = lastSecondaryRewardType,
                secondaryRewardSource = CurrencyUpdateSource.LeaderboardReward
            });
        }

        private string GetAchievementNotificationMessage(Achievement a, bool extraLine)
        {
            // With extraLine the title and reward text sit on separate lines; otherwise they are
            // joined by a space. A Reshuffle currency reward picks the reshuffle text, and every
            // other achievement, including magic rewards, gets the collection-item text.
            var breakLine = extraLine ? Environment.NewLine : " ";

            var secondaryToastMessage = string.Empty;
            if (a.HasCurrencyReward() && a.rewardCurrencyName == CurrencyName.Reshuffle)
            {
                secondaryToastMessage = Language.Get(localizationRewardReshuffle);
            }
            else
            {
                secondaryToastMessage = Language.Get(localizationKeyCollectionItemUnlocked);
            }
            
            return a.GetTitleWithRequiredAmountAsString() + breakLine + secondaryToastMessage;
        }

        protected void AtAchievementChanged(Achievements.AchievementChannel.AchievementsUnlocked e)
        {
            // Achievements reported during startup are not shown as toasts.
            if (e.fromStartUp)
            {
                return;
            }

            foreach (var achivement in e.achivements)
            {
                // Magic or Reshuffle rewards with a positive quantity get a reward toast that
                // stays until closed and grants the currency when it shows. A quantity of 0 falls
                // through to the plain toast below.
                if (achivement.rewardCurrencyName == CurrencyName.Magic || achivement.rewardCurrencyName == CurrencyName.Reshuffle)
                {
                    if (achivement.rewardCurrencyQuantity > 0)
                    {
                        AddToast(new RewardToastNotification
                        {
                            priority = BaseToastNotification.Priority.ItemUnlocked,
                            message = GetAchievementNotificationMessage(achivement, true),
                            autoHide = false,
                            hasCloseButton = true,
                            timeOnScreen = -1f,
                            showCallback = toast =>
                            {
                                EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyByName(achivement.rewardCurrencyName,
                                                                                                     achivement.rewardCurrencyQuantity,
                                                                                                     CurrencyUpdateSource.Reward));
                            },
                            rewardAmount = achivement.rewardCurrencyQuantity,
                            rewardName = achivement.rewardCurrencyName,
                            rewardSource = CurrencyUpdateSource.Reward
                        });

                        // Skips the plain toast, so each achievement is queued only once.
                        continue;
                    }
                }

                // Plain toasts hide after achievementTimeOnScreen seconds and pass the achievement
                // index as internalPriority.
                AddToast(new BaseToastNotification
                {
                    priority = BaseToastNotification.Priority.ItemUnlocked,
                    message = GetAchievementNotificationMessage(achivement, true),
                    autoHide = true,
                    hasCloseButton = true,
                    timeOnScreen = achievementTimeOnScreen,
                    internalPriority = achivement.index
                });
            }
        }
        
        private void AtIdentitySwithcFinished(CIL.CilEventChannel.IdentitySwitchFinished e)
        {
            // Switching to the local identity keeps the current toasts; any other identity clears
            // them through StopAndClear.
            if (e.localIdentitySelected)
            {
                return;
            }
            
            StopAndClear();
        }
        
        protected string GetLastResultText(long lastScore, int lastRank, int lastReward, int lastSecondaryReward, string lastSecondaryRewardType)
        {
            // Only the tower leaderboard manager can format the result text; any other type, or no
            // manager yet, throws a UnityException.
            var ldbManagerTower = ldbManager as Leaderboard.TowerLeaderboardManager;
            if (ldbManagerTower == null)
            {
                throw new UnityException("ldbManager is not TowerLeaderboardManager!");
            }
            
            return ldbManagerTower.GetLastResultText(lastScore, lastRank, lastReward, lastSecondaryReward, lastSecondaryRewardType);
        }
        #endregion
    }
}
