/*
 * Drives the single on-screen toast view. The manager calls Init with a notification and then
 * Show, which builds a DOTween sequence: it runs the show callback, slides the view from its
 * off-screen position to zero, then triggers the reward animation. For auto-hiding toasts the
 * sequence then waits and slides back out before calling Finished. Pause parks the view off-screen
 * and remembers where it was; Resume restores that position and continues the sequence. Finished
 * reports to the notification's hideCallback, drops the settings and kills the sequence.
 */
using UnityEngine.UI;
using UnityEngine;
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.UI;
using Jalbelio.Events;
using Jalbelio.Currencies;

namespace Jalbelio.ToastNotifications
{
    public class ToastNotificationViewModel : LanmeLia
    {
        public Text text;

        public GameObject closeButton;
        public Transform tweenTarget;
        public bool isPaused;

        public GameObject animationObject;
        public RectTransform backgroundRect;
        public bool verticalAnimation = true;
        /// <summary>
        /// Off-screen targets. Vertical mode slides along Y to this value; horizontal mode slides
        /// along X to offScreenXPosition and keeps Y.
        /// </summary>
        public int offScreenYPosition = 300;
        public int offScreenXPosition = -1920;
        public float animationDuration = 0.5f;
        /// <summary>
        /// Background height used normally. backgroundSizeScaled replaces it when the canvas scaler
        /// reports an adjusted scale.
        /// </summary>
        public float backgroundSizeRegular = 260;
        public float backgroundSizeScaled = 230;

        protected ToastNotificationsManager notificationsManager;
        protected BaseToastNotification toastSettings;

        CustomCanvasScaler customCanvasScaler;
        Sequence mainSequence;
        RectTransform rect;
        Vector2 positionOnPause;

        void Start()
        {
            base.Start();
            // When no target is set, the animation uses this object's own transform and its
            // RectTransform.
            if (tweenTarget == null)
            {
                tweenTarget = transform;
            }

            if (rect == null)
            {
                rect = tweenTarget.GetComponent<RectTransform>();
            }

            if (customCanvasScaler == null)
            {
                customCanvasScaler = GetMyCustomCanvasScaler();
            }

            ForceSetOffscreen();
        }

        void ForceSetOffscreen()
        {
            // Vertical mode also resets X to 0, while horizontal mode keeps the current Y.
            if (verticalAnimation) rect.anchoredPosition = new Vector2(0, offScreenYPosition);
            else rect.anchoredPosition = new Vector2(offScreenXPosition, rect.anchoredPosition.y);
        }

        public void Init(BaseToastNotification notifSettings, ToastNotificationsManager notifManager)
        {
            notificationsManager = notifManager;
            toastSettings = notifSettings;
            UpdateUI();
        }

        protected virtual void UpdateUI()
        {
            text.text = toastSettings.message;
            closeButton.SetActive(toastSettings.hasCloseButton);
            // The background is resized only when it is assigned and active.
            if (backgroundRect != null && backgroundRect.gameObject.activeSelf)
            {
                if (customCanvasScaler != null && customCanvasScaler.HasScaleBeenAdjusted())
                {
                    backgroundRect.sizeDelta = new Vector2(backgroundRect.sizeDelta.x, backgroundSizeScaled);
                }
                else
                {
                    backgroundRect.sizeDelta = new Vector2(backgroundRect.sizeDelta.x, backgroundSizeRegular);
                }
            }
        }

        public virtual void Show()
        {
            mainSequence = DOTween.Sequence();
            mainSequence.SetAutoKill(true);
            // The show callback runs before the slide-in starts, and that is when reward toasts
            // grant their currency.
            mainSequence.AppendCallback(() =>
            {
                if (toastSettings.showCallback != null)
                    toastSettings.showCallback(gameObject);
            });
            // The true argument snaps positions to whole numbers.
            if (verticalAnimation) mainSequence.Append(rect.DOAnchorPosY(0, animationDuration, true).SetEase(Ease.Linear));
            else mainSequence.Append(rect.DOAnchorPosX(0, animationDuration, true).SetEase(Ease.Linear));
            mainSequence.AppendCallback(() => PayoutReawardFromToast());

            // Without autoHide, or with timeOnScreen at 0, the sequence ends with the toast still
            // on screen. It then leaves only through AtClosePressed or a Finished call from
            // outside.
            if (toastSettings.autoHide && toastSettings.timeOnScreen > 0)
            {
                mainSequence.AppendInterval(toastSettings.timeOnScreen);
                if (verticalAnimation) mainSequence.Append(rect.DOAnchorPosY(offScreenYPosition, animationDuration, true).SetEase(Ease.Linear));
                else mainSequence.Append(rect.DOAnchorPosX(offScreenXPosition, animationDuration, true).SetEase(Ease.Linear));
                mainSequence.AppendCallback(() =>
                {
                    Finished(true);
                });
            }
            mainSequence.Play();
        }

        /// <summary>
        /// For Magic, Reshuffle or Multiplier rewards, publishes the collect animation from
        /// animationObject's position and returns true. The paid-out flag is set before the
        /// currency check, so a reward in any other currency is marked paid without an animation
        /// and returns false.
        /// </summary>
        protected virtual bool PayoutReawardFromToast()
        {
            if (animationObject != null && toastSettings != null && toastSettings is RewardToastNotification)
            {
                RewardToastNotification reward = (RewardToastNotification)toastSettings;
                if (reward != null && reward.rewardAmount > 0 && !reward.rewardPayedOut)
                {
                    reward.rewardPayedOut = true;
                    if (reward.rewardName == CurrencyName.Magic)
                    {
                        EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<Currency.Magic>(animationObject.transform.position));
                        return true;
                    }
                    else if (reward.rewardName == CurrencyName.Reshuffle)
                    {
                        EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<Currency.Reshuffle>(animationObject.transform.position));
                        return true;
                    }
                    else if (reward.rewardName == CurrencyName.Multiplier)
                    {
                        EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<Currency.Multiplier>(animationObject.transform.position));
                        return true;
                    }
                }
            }
            return false;
        }

        public virtual void Pause()
        {
            if (mainSequence != null)
            {
                isPaused = true;
                // The position is saved before the toast moves off-screen, so Resume can put it
                // back exactly where it stopped.
                mainSequence.Pause();
                if (rect == null)
                {
                    rect = tweenTarget.GetComponent<RectTransform>();
                }
                positionOnPause = rect.anchoredPosition;
                ForceSetOffscreen();
            }
        }

        public virtual void Resume()
        {
            if (mainSequence != null)
            {
                isPaused = false;
                if (rect == null)
                {
                    rect = tweenTarget.GetComponent<RectTransform>();
                }
                rect.anchoredPosition = positionOnPause;
                mainSequence.Play();
            }
        }

        public virtual void Finished(bool closedByUserOrTimedOut)
        {
            // The second hideCallback argument is always false from here.
            if (toastSettings != null && toastSettings.hideCallback != null)
            {
                toastSettings.hideCallback(closedByUserOrTimedOut, false);
            }

            // Clearing the settings makes a repeated Finished call skip the hideCallback.
            toastSettings = null;

            if (mainSequence != null)
            {
                // Kill(false) stops the sequence without completing it, so its remaining steps,
                // including its own Finished call, never run.
                mainSequence.Kill(false);
                mainSequence = null;
            }
            if (rect == null)
            {
                rect = tweenTarget.GetComponent<RectTransform>();
            }
            ForceSetOffscreen();
            isPaused = false;
        }

        public virtual void AtClosePressed()
        {
            // The running sequence is killed without completing, so its timed hide never fires.
            // The replacement only slides the toast out and calls Finished when done.
            mainSequence.Kill(false);
            mainSequence = DOTween.Sequence();
            if (verticalAnimation) mainSequence.Append(rect.DOAnchorPosY(offScreenYPosition, animationDuration, true).SetEase(Ease.Linear).OnComplete(() =>
            {
                Finished(true);
            }));
            else mainSequence.Append(rect.DOAnchorPosX(offScreenXPosition, animationDuration, true).SetEase(Ease.Linear).OnComplete(() =>
            {
                Finished(true);
            }));
        }
    }
}
