/*
 * Plain settings for one toast: its text, queue priority, whether it hides itself and after how
 * long, a close button, and callbacks run when it is shown and hidden.
 */
using System;
using UnityEngine;

namespace Jalbelio.ToastNotifications
{
    public class BaseToastNotification
    {
        public enum Priority
        {
            None = int.MaxValue,
            ChallengeEventReward = 1,
            EventEnded = 2,
            LeaderboardReset = 3,
            AchievementsFTUE = 4,
            ItemUnlocked = 5
        }

        public Priority priority;
        public string message;
        public bool autoHide;
        public bool hasCloseButton;
        public float timeOnScreen;
        /// <summary>
        /// Toasts within one priority are sorted by this only when it differs from the default.
        /// </summary>
        public int internalPriority = int.MaxValue;

        public Action<GameObject> showCallback;
        public Action<bool, bool> hideCallback;
    }
}
