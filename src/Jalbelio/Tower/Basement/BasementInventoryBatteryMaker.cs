/*
 * Drives the basement battery display: its slider, number and fill color mirror the player's power
 * from BasementPlayerStorage and refresh on event-bus messages about lamp card animations and
 * visual power updates. The battery stays hidden until FTUE storage, delivered by a provider
 * event, reports at least step 1 for the Basement feature and health is not negative.
 * SetBatteryForTutorial and DoShopAnimation turn an instance into a detached copy that drops its
 * listeners and shows a fixed or looping fill. Start skips all setup for such copies.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.BoardV2;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Framework.FTUE;
using Jalbelio.Navigation;

namespace Jalbelio.Tower.Basement
{
    public class BasementInventoryBatteryMaker: LanmeLia
    {
        public CanvasGroup batteryCanvas;
        public Text batteryText;
        public Slider batterySlider;
        public Image batteryFill;
        public Image batteryGlow;
        public Image batteryShopIcon;
        public Image batteryBackground;
        public Button batteryShopButton;
        public GameObject batteryToClone;
        public GameObject batteryHolder;

        /// <summary>
        /// Mirrors whether the battery is shown, so UpdateBattery calls SetBatteryEnabled only when
        /// visibility actually changes.
        /// </summary>
        private bool batteryEnabled;
        private float animationDuration = 0.5f;

        private BasementPlayerStorage basementPlayerStorage;
        private IFtueStorage towerFtueStorage;
        private Tween sliderTween;
        private Sequence textSequence;
        private Sequence glowSequence;
        /// <summary>
        /// Guards against scheduling the repeating low-power animation twice.
        /// </summary>
        private bool lowPowerAnimating;
        private bool chargeStarted;
        /// <summary>
        /// Set by SetBatteryForTutorial and DoShopAnimation; makes Start skip listeners and the
        /// initial refresh.
        /// </summary>
        private bool isCloneBattery;
        private Sequence shopSequence;

        /// <summary>
        /// Upper bounds of percentage bands mapped to fill colors, from red at 9 to green at 100.
        /// SetBatteryFillColor takes the first key that is not below the rounded percentage.
        /// </summary>
        private Dictionary<int, Color32> colorsData = new Dictionary<int, Color32>
        {
            {9, new Color32(234, 42, 11, 255)},
            {19, new Color32(244, 81, 6, 255)},
            {34, new Color32(244, 161, 8, 255)},
            {49, new Color32(232, 199, 17, 255)},
            {64, new Color32(183, 209, 21, 255)},
            {79, new Color32(127, 221, 27, 255)},
            {100, new Color32(48, 203, 0, 255)}
        };

        private void Start()
        {
            base.Start();

            // A shop sequence built before Start, or a tutorial or shop copy, has already set its
            // display. Subscribing would let live power updates overwrite it.
            if (shopSequence != null || isCloneBattery)
            {
                return;
            }
            // Starts hidden without a fade; UpdateBattery then fades it in only if the storage
            // checks pass.
            SetBatteryEnabled(false, false);
            AttachListeners();
            UpdateBattery(initialLoad: true);
        }

        public void SetShop(bool enabled)
        {
            if (chargeStarted)
            {
                return;
            }

            batteryShopButton.interactable = enabled;
            batteryShopIcon.gameObject.SetActive(enabled);
        }

        public void OnShopButtonClicked()
        {
            EventBus.Instance.Publish(
                new NavigationChannel.Open(new BasementNavigationChannel.PowerShopMetaScreen()));
        }

        // Clone battery to use it on animations
        public GameObject GetBatteryClone()
        {
            var cloneBattery = Instantiate(batteryToClone, batteryToClone.transform.position,
                batteryToClone.transform.rotation);

            cloneBattery.transform.SetParent(batteryToClone.transform.parent);
            // SetParent keeps the world transform by default, so the local scale is copied from
            // the original afterwards.
            cloneBattery.transform.localScale = batteryToClone.transform.localScale;
            return cloneBattery;
        }

        private void AttachListeners()
        {
            // Only lamp cards refresh the battery when their animation starts, and the refresh is
            // not animated.
            EventBus.Instance.AddListener<BasementChannel.LightCardObjectAnimationStart>(this, e =>
            {
                if (e.card.lightType != LightCard.LightType.Lamp)
                {
                    return;
                }
                UpdateBattery();
            });

            EventBus.Instance.AddListener<BasementChannel.UpdatePowerVisually>(this, e => UpdateBattery(e.animated));

            EventBus.Instance.AddListener<BasementChannel.LightCardObjectAnimationEnd>(this, e => UpdateBattery(initialLoad:true));

            // FTUE storage arrives only through this event; until then UpdateBattery keeps the
            // battery hidden.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<IFtueStorage>>(
                this, e=> towerFtueStorage = e.instance
            );

            if (basementPlayerStorage == null)
            {
                basementPlayerStorage = BasementPlayerStorage.Instance;
            }
        }

        private void UpdateBattery(bool animated = false, bool initialLoad = false)
        {
            // A missing storage, a Basement FTUE step below 1 or negative health hides the battery
            // with a fade if it was showing.
            if (basementPlayerStorage == null || towerFtueStorage == null || towerFtueStorage.GetStepFor(FeatureId.Basement) < 1 ||
                basementPlayerStorage.healthPoints < 0)
            {
                if (batteryEnabled)
                {
                    batteryEnabled = false;
                    SetBatteryEnabled(false, true);
                }
                return;
            }

            float endPercentage = basementPlayerStorage.GetPowerPercentage();
            // initialLoad wins over animated: when both are true the slider still snaps.
            if (!animated || initialLoad)
            {
                SetBatteryUI(endPercentage, basementPlayerStorage.healthPoints.ToString());
            }
            else
            {
                // Animates from whatever the slider currently shows, which may be mid-tween, to
                // the new percentage.
                SetBatteryUIAnimated(batterySlider.value, endPercentage);
            }

            // The shop is offered whenever health differs from its maximum, for example 7 of 10.
            SetShop(basementPlayerStorage.healthPoints != basementPlayerStorage.maxHealthPoints);

            if (!batteryEnabled)
            {
                batteryEnabled = true;
                SetBatteryEnabled(true, true);
            }
        }
        
        private void SetBatteryUI(float endValue, string textValue)
        {
            batteryText.text = textValue;
            batterySlider.value = endValue;
            SetBatteryFillColor(endValue);
        }
        
        private void SetBatteryUIAnimated(float startValue, float endValue)
        {
            // The number updates at once; only the slider, the text punch and the glow animate.
            batteryText.text = basementPlayerStorage.healthPoints.ToString();

            // Staying at full power, for example 100 to 100, skips all animation.
            if (startValue >= 100 && endValue >= 100)
            {
                return;
            }

            // Tween length is 0.3s, or 0.6s once a charge has started. The slider uses 0 when the
            // start and end values match.
            float batteryTweenDuration = chargeStarted ? 0.6f : 0.3f;
            float duration = startValue == endValue ? 0 : batteryTweenDuration;

            Vector3 batteryChangePunch = new Vector3(1.2f, 1.2f, 1.2f);

            if (sliderTween != null)
            {
                // Kill(true) completes the old tween first. The text scale returns to one and the
                // slider reaches the previous target before the new tweens start.
                sliderTween.Kill(true);
            }
            if (textSequence != null)
            {
                textSequence.Kill(true);
            }
            if (glowSequence != null)
            {
                glowSequence.Kill(true);
            }

            textSequence = DOTween.Sequence();
            // With 0.3s, the text grows to 1.2 over 0.15s and shrinks back over the next 0.15s.
            textSequence.Insert(0, batteryText.transform.DOScale(batteryChangePunch, batteryTweenDuration / 2f));
            textSequence.Insert(batteryTweenDuration / 2f, batteryText.transform.DOScale(Vector3.one, batteryTweenDuration / 2f));
            textSequence.Play();

            if (startValue != endValue)
            {
                // The setter recolors the fill at each step, so the color bands change during the
                // sweep.
                sliderTween = DOTween.To(() => batterySlider.value, x =>
                {
                    batterySlider.value = x;
                    SetBatteryFillColor(x);
                }, endValue, duration);
                // BoardBatteryAnimationFinished is published only when the slider actually moves.
                sliderTween.OnComplete(() =>
                {
                    EventBus.Instance.Publish(new BasementChannel.BoardBatteryAnimationFinished());
                });
                sliderTween.Play();
            }
            else
            {
                batterySlider.value = endValue;
            }

            // Trigger low power animation
            if (endValue < 10 && !lowPowerAnimating)
            {
                lowPowerAnimating = true;
                InvokeRepeating(nameof(DoLowPowerAnimation), 0, 3f);
            }

            if (endValue >= 10 && lowPowerAnimating)
            {
                // CancelInvoke with no arguments stops every Invoke scheduled on this component,
                // here the low-power repeat.
                CancelInvoke();
                lowPowerAnimating = false;
            }

            // Trigger full power animation and glow
            if (endValue >= 100)
            {
                AnimationHelper.StartAllAnimationsInChildren(gameObject, AnimationHelper.AnimationMarkers.BasementBatteryFullPower);
            }

            // Only rises glow: going from 40 to 55 fades the glow in and out, while a drop from 55
            // to 40 does not.
            if (endValue - startValue > 0)
            {
                glowSequence = DOTween.Sequence();
                glowSequence.Insert(0, batteryGlow.DOFade(1, batteryTweenDuration / 2));
                glowSequence.Insert(batteryTweenDuration / 2, batteryGlow.DOFade(0, batteryTweenDuration / 2));
                glowSequence.Play();
            }
        }

        private void DoLowPowerAnimation()
        {
            AnimationHelper.StartAllAnimationsInChildren(gameObject, AnimationHelper.AnimationMarkers.BasementBatteryLowPower);
        }

        private void SetBatteryFillColor(float percentage)
        {
            // Starts from the current color, so a percentage above every key leaves the fill
            // unchanged.
            var currentColor = (Color32) batteryFill.color;

            foreach (int value in colorsData.Keys)
            {
                // Rounding decides the band: 9.4 rounds to 9 and is red, while 9.6 rounds to 10
                // and falls in the 19 band.
                if (Mathf.RoundToInt(percentage) <= value)
                {
                    currentColor = colorsData[value];
                    break;
                }
            }

            batteryFill.color = currentColor;
        }

        /// <summary>
        /// Animated changes fade the canvas over animationDuration (0.5s). A hide always ends by
        /// deactivating the object and resetting alpha to 1, so a later instant show is visible.
        /// </summary>
        public void SetBatteryEnabled(bool setEnabled, bool setAnimated)
        {
            if (setEnabled)
            {
                if (setAnimated)
                {
                    batteryCanvas.alpha = 0;
                    gameObject.SetActive(true);

                    var sequence = DOTween.Sequence();
                    sequence.Insert(0, batteryCanvas.DOFade(1, animationDuration));
                    sequence.OnComplete(() =>
                    {
                    });
                    sequence.Play();
                }
                else
                {
                    batteryCanvas.alpha = 1;
                    gameObject.SetActive(true);
                }
            }
            else
            {
                if (setAnimated)
                {
                    batteryCanvas.alpha = 1;
                    gameObject.SetActive(true);

                    var sequence = DOTween.Sequence();
                    sequence.Insert(0, batteryCanvas.DOFade(0, animationDuration));
                    sequence.OnComplete(() =>
                    {
                        gameObject.SetActive(false);
                        batteryCanvas.alpha = 1;
                    });
                    sequence.Play();
                }
                else
                {
                    gameObject.SetActive(false);
                    batteryCanvas.alpha = 1;
                }
            }
        }

        /// <summary>
        /// Stops the low-power repeat, kills the looping shop sequence and removes every listener
        /// this component added.
        /// </summary>
        private void OnDestroy()
        {
            CancelInvoke();
            if (shopSequence != null)
            {
                shopSequence.Kill();
            }
            EventBus.Instance.RemoveAllListeners(this);
        }

        public GameObject GetBatteryObjectToAnimate()
        {
            return batteryHolder;
        }

        public Image GetBatteryBackground()
        {
            return batteryBackground;
        }

        /// <summary>
        /// Marks this instance as a copy and drops its listeners so live updates cannot change it.
        /// It then hides the shop and shows the stored power without animation.
        /// </summary>
        public void SetBatteryForTutorial()
        {
            if(basementPlayerStorage == null)
            {
                basementPlayerStorage = BasementPlayerStorage.Instance;
            }

            isCloneBattery = true;
            EventBus.Instance.RemoveAllListeners(this);

            SetShop(false);
            SetBatteryUI(basementPlayerStorage.GetPowerPercentage(), basementPlayerStorage.healthPoints.ToString());
        }

        /// <summary>
        /// Returns a paused, endlessly looping sequence for the caller to play: a 0.5s wait, a
        /// linear fill from current power to 100%, a 0.5s glow in and out, then a 1s wait. Fill
        /// time is (100 - start) / speed; for example, 40% at speed 20 takes 3s.
        /// </summary>
        public Sequence DoShopAnimation(float speed)
        {
            if (basementPlayerStorage == null)
            {
                basementPlayerStorage = BasementPlayerStorage.Instance;
            }

            isCloneBattery = true;
            EventBus.Instance.RemoveAllListeners(this);

            float startPercentage = basementPlayerStorage.GetPowerPercentage();
            float endPercentage = 100f;
            float animatedPercentage = startPercentage;

            SetShop(false);
            SetBatteryUI(animatedPercentage, basementPlayerStorage.healthPoints.ToString());

            float shopAnimationDuration = (endPercentage - startPercentage) / speed;

            shopSequence = DOTween.Sequence();
            shopSequence.AppendInterval(0.5f);
            shopSequence.Append(DOTween.To(() => animatedPercentage, x =>
            {
                animatedPercentage = x;

                // The displayed number is derived from the animated percentage; for example, 50%
                // of a maximum of 30 shows 15.
                float batteryHealth = Mathf.Lerp(0, basementPlayerStorage.maxHealthPoints, animatedPercentage / 100f);
                SetBatteryUI(animatedPercentage, Mathf.RoundToInt(batteryHealth).ToString());
            }, endPercentage, shopAnimationDuration).SetEase(Ease.Linear));
            shopSequence.Append(batteryGlow.DOFade(1, 0.5f));
            shopSequence.Append(batteryGlow.DOFade(0, 0.5f));
            shopSequence.AppendInterval(1f);
            shopSequence.SetLoops(-1);
            shopSequence.Pause();

            return shopSequence;
        }
    }
}
