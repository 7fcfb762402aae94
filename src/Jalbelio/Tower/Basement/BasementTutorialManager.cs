/*
 * Runs the basement's first-time tutorials and the reward popup by reacting to event-bus messages.
 * BeforeConsumeCard sets flags when a light card is about to be used. Callers read those flags
 * through ShouldShowRewardModal and ShouldShowTutorialModal, then call ShowRewardModal or
 * ShowTutorialModal with a callback. That callback is stored and runs once, when an AutoClose
 * event arrives from the matching screen. A separate power tutorial advances through steps 0 to 3,
 * saved in player prefs, as the power percentage falls. Starting a game resets the per-game flags.
 */
using System;
using Jalbelio.Base;
using Jalbelio.BoardV2;
using Jalbelio.Events;
using Jalbelio.Framework.FTUE;
using static Jalbelio.Navigation.Manager;
using Jalbelio.Sound;
using UnityEngine;
using static Jalbelio.Navigation.NavigationChannel;

namespace Jalbelio.Tower.Basement {
    public class BasementTutorialManager : BelriLin {
        /// <summary>
        /// Player-prefs key for the power tutorial step. 0 means nothing shown and 3 or more means
        /// complete.
        /// </summary>
        const string powerFtueStepKey = "basementPowerFtueStepKey";
        /// <summary>
        /// Filled only when the provider event arrives. The power-tutorial methods dereference it
        /// without a check, so that event must come first.
        /// </summary>
        IFtueStorage towerFtueStorage;
        private static BasementTutorialManager instance;
        /// <summary>
        /// Each callback field holds one callback. A second Show call before the modal closes
        /// replaces the earlier one.
        /// </summary>
        private Action rewardScreenCallback;
        private Action tutorialCallback;
        private bool shouldShowRewardScreen = false;
        private bool shouldShowTutorialScreen = false;
        private bool isPowerTutorial = false;
        /// <summary>
        /// The card type that last raised a tutorial, reported by GetLightCardType.
        /// </summary>
        private LightCard.LightType tutorialCardType;

        /// <summary>
        /// The static instance is reassigned on every construction, so Instance returns the latest
        /// manager.
        /// </summary>
        public BasementTutorialManager() {
            instance = this;
            AddListeners();
        }

        public static BasementTutorialManager Instance => instance;

        void AddListeners() {
            
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<IFtueStorage>>(this,
                (StickyChannel.ProviderRequestAsync<IFtueStorage> e) => { towerFtueStorage = e.instance; });
            
            EventBus.Instance.AddListener<AutoClose>(this, AtModalClosed);
            EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
            
            // Power is re-checked both after a visual power update and after a light card
            // animation ends, so a threshold crossing is caught by whichever comes first.
            EventBus.Instance.AddListener<BasementChannel.UpdatePowerVisually>(this, (BasementChannel.UpdatePowerVisually e) =>
            {
                UpdateShouldShowPowerTutorial();
            });
            
            EventBus.Instance.AddListener<BasementChannel.LightCardObjectAnimationEnd>(this, (BasementChannel.LightCardObjectAnimationEnd e) =>
            {
                UpdateShouldShowPowerTutorial();
            });
        }

        private void AtModalClosed(AutoClose e) {
            // Screens are matched by simple type name, not type identity. Clearing the field after
            // the call makes each callback fire at most once.
            if (e.sender.GetType().Name == typeof(BasementNavigationChannel.RewardScreen).Name && rewardScreenCallback != null) {
                rewardScreenCallback.Invoke();
                rewardScreenCallback = null;
            }
            if (e.sender.GetType().Name == typeof(BasementNavigationChannel.TutorialPopup).Name && tutorialCallback != null) {
                tutorialCallback.Invoke();
                tutorialCallback = null;
            }
        }

        /// <summary>
        /// Clears tutorial and reward flags so state left from an earlier game does not show a
        /// modal in the new one.
        /// </summary>
        private void AtStartGame(GameChannel.StartGame e) {
            shouldShowRewardScreen = false;
            shouldShowTutorialScreen = false;
            isPowerTutorial = false;
        }
        
        private void AtFinishGame(GameChannel.TheGameHasFinished e) {
            shouldShowRewardScreen = false;
            shouldShowTutorialScreen = false;
            isPowerTutorial = false;
        }

        /// <summary>
        /// The else-if chain advances at most one step per call, and steps must be passed in order.
        /// At step 0 with 45% power, the step is saved as 1 and the tutorial shows. A later call at
        /// 20% moves it to 2. At step 2 with healthPoints 0, it moves to 3. A 20% reading at step 0
        /// matches nothing.
        /// </summary>
        private void UpdateShouldShowPowerTutorial() {
            if (PowerFTUEComplete() || BasementPlayerStorage.Instance == null) {
                return;
            }

            if (towerFtueStorage.GetStepFor("basement") >= 1) {
                float powerPercentage = BasementPlayerStorage.Instance.GetPowerPercentage();
                
                if (powerPercentage >= 30 && powerPercentage < 100 && GetPowerFTUEStep() == 0) {
                    
                    SavePowerFTUEStep(1);
                    ShowPowerTutorial(powerPercentage);
                    
                }
                else
                if (powerPercentage > 0 && powerPercentage < 30 && GetPowerFTUEStep() == 1) {

                    SavePowerFTUEStep(2);
                    ShowPowerTutorial(powerPercentage);
                    
                }
                else
                if (BasementPlayerStorage.Instance.healthPoints == 0 && GetPowerFTUEStep() == 2) {

                    SavePowerFTUEStep(3);
                    ShowPowerTutorial(powerPercentage);
                    
                }

                // Runs on every call once the basement step is at least 1, whether or not a power
                // step was shown. Step 2 is therefore reached through the power path, not through
                // a card.
                if (towerFtueStorage.GetStepFor("basement") < 2) {
                    towerFtueStorage.SetStepFor(2, "basement", false);
                }
            }
        }
        
        /// <summary>
        /// Applies the same three conditions as UpdateShouldShowPowerTutorial but only reports
        /// them. It saves and shows nothing. Once the step is 3 or more, no branch matches and the
        /// result is false.
        /// </summary>
        public bool ShouldShowPowerTutorial() {
            if (towerFtueStorage.GetStepFor("basement") >= 1) {
                float powerPercentage = BasementPlayerStorage.Instance.GetPowerPercentage();
                
                if (powerPercentage >= 30 && powerPercentage < 100 && GetPowerFTUEStep() == 0) {
                    return true;
                }
                if (powerPercentage > 0 && powerPercentage < 30 && GetPowerFTUEStep() == 1) {
                    return true;
                }
                if (BasementPlayerStorage.Instance.healthPoints == 0 && GetPowerFTUEStep() == 2) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Does nothing unless a game is running. When the modal closes, the callback decides from
        /// the powerPercentage captured now. A value above 0 resumes the paused game. Any other
        /// value ends the user's board as a loss with ResultType.LosePower.
        /// </summary>
        private void ShowPowerTutorial(float powerPercentage) {
            if (!GameKlondikeBase.Instance.gameStarted) {
                return;
            }
            
            isPowerTutorial = true;
            shouldShowTutorialScreen = true;
            EventBus.Instance.Publish(new GameChannel.PauseGame());
            ShowTutorialModal(
                () => {
                    isPowerTutorial = false;
                    shouldShowTutorialScreen = false;
                    EventBus.Instance.Publish(new BasementChannel.PowerTutorialFinished());
                    if (powerPercentage > 0) {
                        EventBus.Instance.Publish(new GameChannel.ResumeGame());
                    }
                    else {
                        SolitaireBoardModel userBoard = GameKlondikeBase.Instance.GetUserBoard();
                        userBoard.myBus.Publish(new BoardChannel.UserFinishedGame(userBoard.player, false, true,
                            customResultType: ResultType.LosePower));
                    }
                }
            );
        }

        /// <summary>
        /// Each check is independent, so one Generator card can set both the reward flag and a
        /// tutorial flag. A card tutorial only raises the basement step: Lamp to 1, Charger to 3,
        /// Battery to 4, Generator to 5. Once the stored step reaches that value, the card no
        /// longer triggers its tutorial. The reward flag is set when the generator card would
        /// supply the last missing part before the checkpoint is passed.
        /// </summary>
        public void BeforeConsumeCard(LightCard lightCard) {

            if (lightCard.lightType == LightCard.LightType.Generator &&
                BasementPlayerStorage.Instance.generatorParts == BasementPlayerStorage.Instance.maxGeneratorParts - 1 &&
                !BasementPlayerStorage.Instance.passedCheckpoint) {
                shouldShowRewardScreen = true;
            }

            // BASEMENT FTUE ############
            if (lightCard.lightType == LightCard.LightType.Lamp &&
                this.towerFtueStorage != null &&
                this.towerFtueStorage.GetStepFor("basement") < 1) {
                tutorialCardType = lightCard.lightType;
                shouldShowTutorialScreen = true;
                this.towerFtueStorage.SetStepFor(1, "basement", false);
            }

            if (lightCard.lightType == LightCard.LightType.Charger &&
                this.towerFtueStorage != null &&
                this.towerFtueStorage.GetStepFor("basement") < 3) {
                tutorialCardType = lightCard.lightType;
                shouldShowTutorialScreen = true;
                this.towerFtueStorage.SetStepFor(3, "basement", false);
            }

            if (lightCard.lightType == LightCard.LightType.Battery &&
                this.towerFtueStorage != null &&
                this.towerFtueStorage.GetStepFor("basement") < 4) {
                tutorialCardType = lightCard.lightType;
                shouldShowTutorialScreen = true;
                this.towerFtueStorage.SetStepFor(4, "basement", false);
            }

            if (lightCard.lightType == LightCard.LightType.Generator &&
                this.towerFtueStorage != null &&
                this.towerFtueStorage.GetStepFor("basement") < 5) {
                tutorialCardType = lightCard.lightType;
                shouldShowTutorialScreen = true;
                this.towerFtueStorage.SetStepFor(5, "basement", false);
            }
        }

        public LightCard.LightType GetLightCardType() {
            return tutorialCardType;
        }

        public bool IsPowerTutorial() {
            return isPowerTutorial;
        }

        /// <summary>
        /// The card argument is ignored. The result is whatever flag BeforeConsumeCard or the power
        /// tutorial left set.
        /// </summary>
        public bool ShouldShowRewardModal(LightCard lightCard) {
            return shouldShowRewardScreen;
        }

        public bool ShouldShowTutorialModal(LightCard lightCard) {
            return shouldShowTutorialScreen;
        }

        public void ShowRewardModal(Action callback) {
            rewardScreenCallback = callback;
            // The stored callback runs from AtModalClosed when this RewardScreen sends AutoClose.
            EventBus.Instance.Publish(new Open(new BasementNavigationChannel.RewardScreen(ScreenType.Modal, null)));
        }
        
        public void ShowTutorialModal(Action callback) {
            tutorialCallback = callback;
            // Passes the current tutorial flag to the popup. For the power tutorial,
            // ShowPowerTutorial sets it to true before this call.
            EventBus.Instance.Publish(new Open(new BasementNavigationChannel.TutorialPopup(ScreenType.Modal, shouldShowTutorialScreen)));
        }
        
        /// <summary>
        /// The step only moves forward. For example, with 2 stored, saving 1 or 2 is ignored and
        /// saving 3 is written.
        /// </summary>
        public void SavePowerFTUEStep(int ftueStep) {
            if (ftueStep > GetPowerFTUEStep()) {
                MHPlayerPrefs.SetPref(powerFtueStepKey, ftueStep);
            }
        }

        public int GetPowerFTUEStep() {
            // Returns 0 when the key has never been saved.
            return MHPlayerPrefs.GetPref(powerFtueStepKey, 0);
        }

        public bool PowerFTUEComplete() {
            return GetPowerFTUEStep() >= 3;
        }

        /// <summary>
        /// Removing the key makes GetPowerFTUEStep return 0, so the power tutorial can run again
        /// from its first step.
        /// </summary>
        public void ClearPowerFTUEStep() {
            if (MHPlayerPrefs.HasKey(powerFtueStepKey)) {
                MHPlayerPrefs.DeletePref(powerFtueStepKey);
            }
        }
    }
}
