/*
 * Extends AutoHint so it follows the player's auto-hint setting. With the setting on it behaves
 * like the base class. With it off, restarts leave the countdown paused and GetHint offers only
 * magic hints. Toggling the setting either shows a hint at once or clears the one on screen.
 */
using AlraVex;
using UnityEngine;
using DG.Tweening;

namespace Jalbelio.BoardV2.Hint
{
    public class AutoHintWithSettings : AutoHint
    {
        public AutoHintWithSettings(SolitaireBoardModel boardModel) : base(boardModel)
        {
        }

        protected override void RestartTimer()
        {
            this.initialTimer.Rewind();
            this.loopTimer.Rewind();

            // With the setting off, both sequences stay rewound and paused, so no timed hint
            // follows a move.
            if (UserProfileSettings.AutoHintSetting)
            {
                this.initialTimer.Play();
            }
        }

        protected override Hint GetHint()
        {
            if (myBoard.boardAnimator.IsDragging)
                return null;

            Hint hint = null;

            if (UserProfileSettings.AutoHintSetting)
            {
                hint = myBoard.managers.hintManager.strategy.GetAvailableHint();
            }
            else
            {
                hint = myBoard.managers.hintManager.strategy.GetAvailableMagicHint();
            }

            return hint;
        }

        protected override void AddBoardBusListeners()
        {
            // The setting listener is added on the global EventBus, which RemoveListeners also
            // clears on release.
            base.AddBoardBusListeners();
            
            // Listen for changes in auto hint
            Events.EventBus.Instance.AddListener<UserProfileSettingsChannel.AutoHint>(this, AtAutoHintOptionChanged);
        }

        private void AtAutoHintOptionChanged(UserProfileSettingsChannel.AutoHint e)
        {
            if (e.value)
            {
                // Turning the setting on shows a hint immediately through CheckSecondHint, which
                // also starts the loop. Turning it off only cancels the running animation and
                // leaves the timers as they are.
                StopTimer();
                CheckSecondHint();
            }
            else
            {
                CancelAutoHintAnimation();
            }
        }
    }
}
