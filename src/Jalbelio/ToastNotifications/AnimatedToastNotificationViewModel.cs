using UnityEngine;

namespace Jalbelio.ToastNotifications
{
    /// <summary>
    /// The toast view of the tower: the reused toast view that also plays its Animator's IN
    /// trigger when a toast shows and OUT when it is finished.
    /// </summary>
    public class AnimatedToastNotificationViewModel : ToastNotificationViewModel
    {
        public Animator animator;

        public override void Show()
        {
            SetTrigger("IN");
            base.Show();
        }

        public override void Finished(bool closedByUserOrTimedOut)
        {
            SetTrigger("OUT");
            base.Finished(closedByUserOrTimedOut);
        }

        private void SetTrigger(string trigger)
        {
            if (animator != null)
            {
                animator.SetTrigger(trigger);
            }
        }
    }
}
