/*
 * Shows queued toasts one at a time through a single AnimatedToastNotificationViewModel attached
 * to the popup slot. A coroutine polls the queue every idleTime. When toasts are running, no toast
 * is active and the queue is not empty, it activates the view and hands it the highest-priority
 * toast. The toast's hide callback then either chains the next toast into the same view or
 * releases the view for the coroutine. Pause and resume events toggle running and pause or resume
 * the view. The running, toastActive and sentFirstEvent flags are shared by the coroutine, the
 * callbacks and the listeners.
 */
using System.Collections;
using Jalbelio.Events;
using Jalbelio.ToastNotifications;
using UnityEngine;

namespace Jalbelio.Tower
{
    public class TowerAnimatedToastNotificationsManager : TowerToastNotificationsManager
    {
        #region Private_Fields
        private AnimatedToastNotificationViewModel currentToastAnimated;

        #endregion

        #region Private_Methods
        /// <summary>
        /// The setup callback keeps the view model, pauses it and hides its object, so nothing
        /// appears until ShowToastsCoroutine activates it.
        /// </summary>
        protected override void AttachPrefab()
        {
            EventBus.Instance.Publish(new SlotChannel.ForceAttachGameObject("slot_toast_notifications",
                                                                            Navigation.Manager.ScreenType.Popup,
                                                                            "ToastNotifications",
                                                                            "AnimatedToastNotification",
                                                                            new SlotChannel.CustomModalSetup(go =>
            {
                GameObjectHelper.SetStretched(go);
                currentToastAnimated = go.GetComponent<AnimatedToastNotificationViewModel>();
                currentToastAnimated.Pause();
                go.SetActive(false);
            })));
        }

        /// <summary>
        /// Does not call the base version, so only the listeners registered here are active for
        /// this subclass.
        /// </summary>
        protected override void AddListeners()
        {
            EventBus.Instance.AddListener<ToastNotificationsChannel.ResumeToasts>(this, ev =>
            {
                if (!running)
                {
                    // A resume request that arrives while already running is ignored, so delayed
                    // resumes do not stack.
                    StartCoroutine(ResumeWithDelay(ev.delay));
                }
            });

            EventBus.Instance.AddListener<ToastNotificationsChannel.PauseToasts>(this, ev =>
            {
                if (currentToastAnimated != null)
                {
                    // Marking as viewed finishes the current toast; otherwise it is only paused
                    // and can later be resumed by ResumeWithDelay.
                    if (ev.markCurrentToastAsViewed)
                    {
                        currentToastAnimated.Finished(true);
                    }
                    else
                    {
                        currentToastAnimated.Pause();
                    }
                }
                
                running = false;
            });
            
            EventBus.Instance.AddListener<ToastNotificationsChannel.AddSimpleToast>(this, ev =>
            {
                AddToast(new BaseToastNotification
                {
                    message = ev.message,
                    priority = ev.priority,
                    autoHide = ev.autoHide,
                    timeOnScreen = ev.timeOnScreen
                });
            });

            EventBus.Instance.AddListener<ToastNotificationsChannel.AddToast>(this, ev => AddToast(ev.toast));
            EventBus.Instance.AddListener<Achievements.AchievementChannel.AchievementsUnlocked>(this, AtAchievementChanged);
        }

        protected override IEnumerator ShowToastsCoroutine()
        {
            // Each yield of a plain value waits one frame, so polling starts two frames after the
            // coroutine begins.
            yield return true;
            yield return true;

            while (true)
            {
                if (!running || toastActive || GetNotificationCount() == 0)
                {
                    yield return new WaitForSeconds(idleTime);
                    continue;
                }

                // Set before showing, so later iterations idle until a hide callback clears it.
                toastActive = true;

                if (!sentFirstEvent)
                {
                    sentFirstEvent = true;
                    EventBus.Instance.Publish(new ToastNotificationsChannel.ToastsStarted());
                }

                BaseToastNotification toast = GetFirstNotificationToShow();
                currentToastAnimated.gameObject.SetActive(true);
                // One frame passes between activating the view object and initializing it with the
                // toast.
                yield return true;
                ShowNextToast(toast);

                yield return new WaitForSeconds(idleTime);
            }
        }

        protected override BaseToastNotification GetFirstNotificationToShow()
        {
            // Smaller enum values win: with keys whose values are 3 and 1, the loop keeps 1 and
            // returns the first toast queued under it. The coroutine only calls this when
            // GetNotificationCount is not zero.
            var currentHighestPriority = BaseToastNotification.Priority.None;
            foreach (var i in notificationsDict.Keys)
            {
                if (currentHighestPriority == BaseToastNotification.Priority.None)
                {
                    currentHighestPriority = i;
                }
                else if (i < currentHighestPriority)
                {
                    currentHighestPriority = i;
                }
            }

            return notificationsDict[currentHighestPriority][0];
        }
        
        protected override void ShowNextToast(BaseToastNotification toast, bool triggerShow = true)
        {
            // The toast leaves the queue as soon as it is shown, so HasNotificationsToShow in the
            // callback counts only the toasts still waiting.
            RemoveToast(toast);

            // Adding with += keeps any hide callback the toast already carried, such as the
            // achievements tutorial closed event. When the view reports that it stays active, the
            // next toast is loaded into it without calling Show again.
            toast.hideCallback += (bool closedByUserOrTimedOut, bool toastActiveValue) =>
            {
                if (closedByUserOrTimedOut && !HasNotificationsToShow())
                {
                    sentFirstEvent = false;
                    EventBus.Instance.Publish(new ToastNotificationsChannel.ToastsFinished());
                }

                toastActive = toastActiveValue;

                if (toastActiveValue)
                {
                    var newToast = GetFirstNotificationToShow();
                    ShowNextToast(newToast, false);
                }
            };
            currentToastAnimated.Init(toast, this);
            
            if (triggerShow)
            {
                currentToastAnimated.Show();
            }
        }

        protected override IEnumerator ResumeWithDelay(float delay = 0)
        {
            // statusBefore records running at the start, so after the delay the coroutine quits
            // only if running changed to false meanwhile.
            bool statusBefore = running;
            
            if (delay != 0)
            {
                yield return new WaitForSeconds(delay);
                if (running != statusBefore && !running)
                {
                    yield break;
                }
            }

            running = true;
            // ToastsResumed is published only when a paused toast resumes or toasts are waiting;
            // resuming an empty, idle queue publishes nothing.
            if (currentToastAnimated != null && currentToastAnimated.isPaused)
            {
                EventBus.Instance.Publish(new ToastNotificationsChannel.ToastsResumed());
                currentToastAnimated.Resume();
            } else if (HasNotificationsToShow())
            {
                EventBus.Instance.Publish(new ToastNotificationsChannel.ToastsResumed());
            }
        }
        
        protected override void StopAndClear()
        {
            if (currentToastAnimated != null)
            {
                // The current toast is finished as viewed, then the flags reset and every queued
                // toast is dropped, so the coroutine idles until new toasts and a resume arrive.
                currentToastAnimated.Finished(true);
            }
            running = false;
            toastActive = false;

            notificationsDict.Clear();
        }
        #endregion
    }
}
