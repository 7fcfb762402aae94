/*
 * Base view model for a slider that picks how much currency to convert. Subclasses must call Init
 * to wire the slider and button. They then get whole-number values through OnSliderValueChanged,
 * and a convert request through OnConvertButtonPressed. Clicks pass through a ThrottleCallback and
 * then a one-frame coroutine before the hook runs. Enable and disable switch the button, the
 * slider and the bar sprites together, and start and stop animations run particle systems and
 * animator triggers under one container.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.Currencies.Converters
{
    public class ConversionSliderVM : LanmeLia
    {
        public Button convertButton;
        public Slider slider;

        public Image fillBarImage;
        public Image fillBarBackgroundImage;

        public Sprite disabledBarSprite;
        /// <summary>
        /// Unlike the disabled sprites, the enabled sprites are not set in the inspector; a
        /// subclass must fill them in before calling EnableSlider, or the bars get these unset
        /// values.
        /// </summary>
        protected Sprite enabledBarSprite;

        public Sprite disabledBarBackgroundSprite;
        protected Sprite enabledBarBackgroundSprite;

        private ThrottleCallback convertAction;

        protected bool animationPlaying;

        public string startAnimationTriggerName;
        public string stopAnimationTriggerName;
        public GameObject animationContainer;

        /// <summary>
        /// Until this runs, the slider and button are not connected, and convertAction is null, so
        /// a click would have nothing to trigger.
        /// </summary>
        protected void Init()
        {
            slider.onValueChanged.AddListener(internalSliderValueChanged);

            // Repeated clicks are filtered by the throttle under this key; each accepted click
            // then waits a frame in TriggerClickWithDelay.
            convertAction = new ThrottleCallback(() => {
                StartCoroutine(TriggerClickWithDelay());
            }, "ConvertSliderButton");

            convertButton.onClick.AddListener(ConvertButtonClicked);
        }

        protected void SetSliderSettings(int minValue, int maxValue)
        {
            slider.minValue = minValue;
            slider.maxValue = maxValue;
        }

        protected void EnableSlider()
        {
            convertButton.interactable = true;
            slider.interactable = true;
            SwitchBarSprite(true);
        }

        protected void DisableSlider()
        {
            convertButton.interactable = false;
            slider.interactable = false;
            SwitchBarSprite(false);
        }

        public void StartAnimations()
        {
            // The animationPlaying flag makes start and stop idempotent, so repeated calls from
            // state refreshes neither restart triggers nor stop twice.
            if (animationContainer != null && !animationPlaying)
            {
                animationPlaying = true;
                if (!string.IsNullOrEmpty(startAnimationTriggerName))
                {
                    AnimationHelper.StartAllAnimationsInChildren(animationContainer, startAnimationTriggerName);
                }
                AnimationHelper.StartAllParticleSystemsInChildren(animationContainer);
            }
        }

        public void StopAnimations()
        {
            if (animationContainer != null && animationPlaying)
            {
                animationPlaying = false;
                if (!string.IsNullOrEmpty(stopAnimationTriggerName))
                {
                    AnimationHelper.StartAllAnimationsInChildren(animationContainer, stopAnimationTriggerName);
                }
                AnimationHelper.StopAllParticleSystemsInChildren(animationContainer);
            }
        }

        private void SwitchBarSprite(bool active)
        {
            if (active)
            {
                fillBarBackgroundImage.sprite = enabledBarBackgroundSprite;
                fillBarImage.sprite = enabledBarSprite;
            }
            else
            {
                fillBarBackgroundImage.sprite = disabledBarBackgroundSprite;
                fillBarImage.sprite = disabledBarSprite;
            }
        }

        /// <summary>
        /// The float value is rounded with Mathf.RoundToInt, which rounds halves to even: 2.5 reads
        /// as 2 and 3.5 as 4.
        /// </summary>
        protected int sliderValue {
            get {
                return Mathf.RoundToInt(slider.value);
            }
            set {
                slider.value = value;
            }
        }

        private void ConvertButtonClicked()
        {
            convertAction.Trigger();
        }

        private void internalSliderValueChanged(float value)
        {
            OnSliderValueChanged(Mathf.RoundToInt(value));
        }

        /// <summary>
        /// This removes every event bus listener registered with this component as owner, including
        /// ones a subclass added.
        /// </summary>
        private void OnDestroy()
        {
            EventBus.Instance.RemoveAllListeners(this);
        }

        private System.Collections.IEnumerator TriggerClickWithDelay()
        {
            // Yielding a non-null value that is not a wait instruction makes Unity resume the
            // coroutine on the next frame.
            yield return true;

            OnConvertButtonPressed();
        }

        protected virtual void OnConvertButtonPressed()
        {
        }

        protected virtual void OnSliderValueChanged(int value)
        {
        }
    }
}
