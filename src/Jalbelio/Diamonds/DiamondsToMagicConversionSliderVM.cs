/*
 * Drives the diamonds-to-magic slider. It reads the balance from the DiamondsManager and the
 * maximum magic from the converter, sets the slider range, shows the diamond cost, and converts on
 * click. Purchase and animation events toggle purchaseRunning; while it is set, refreshes update
 * values but leave the slider and animations disabled. After any value change, the description box
 * is clamped inside the canvas in LateUpdate.
 */
using Jalbelio.Currencies;
using Jalbelio.Currencies.Converters;
using static Jalbelio.Currencies.CurrenciesChannel;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using DRADAFEN;
using static DRADAFEN.IAPChannel;
using AlraVex;
using static TournamentChannel;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.Diamonds
{
    public class DiamondsToMagicConversionSliderVM : ConversionSliderVM
    {
        public GameObject conversionDescriptionContainer;
        public RectTransform conversionDescriptionMovableContainer;

        /// <summary>
        /// This is a total margin for both sides, halved per side: with 10, each edge keeps 5% of
        /// the canvas width clear.
        /// </summary>
        public float movableContainerMarginPercentage = 10.0f;

        public Text diamondsQuantityText;
        public Text magicQuantityText;

        private ICurrencyConverter converter;
        private DiamondsManager diamondsManager;
        private ConverterDiamondsToMagicMHModule module;
        /// <summary>
        /// Set when values change and consumed in LateUpdate, so the box is moved once per frame
        /// after the new values are in place.
        /// </summary>
        private bool sliderMoved = false;
        private RectTransform canvasContainer;
        private bool purchaseRunning = false;
        private MagicManager magicManager;
        /// <summary>
        /// The old and new balance from the last diamonds update, reset to 0 at purchase start;
        /// AnimationShouldPlay reads them.
        /// </summary>
        private int diamondsValueBeforePurchase = 0;
        private int diamondsValueAfterPurchase = 0;

        private void Start()
        {
            base.Start();

            // Init runs first, and the enabled sprites are taken from the images' current sprites
            // before anything can disable the slider.
            Init();
            enabledBarSprite = fillBarImage.sprite;
            enabledBarBackgroundSprite = fillBarBackgroundImage.sprite;

            module = GetMHModule<ConverterDiamondsToMagicMHModule>();

            EventBus.Instance.AddListener<ProviderRequestAsync<CurrencyConverter<Currency.Diamonds, Currency.Magic>>>(this, (ProviderRequestAsync<CurrencyConverter<Currency.Diamonds, Currency.Magic>> e) => {
                converter = e.instance;
            });

            EventBus.Instance.AddListener<ProviderRequestAsync<MagicManager>>(this, (ProviderRequestAsync<MagicManager> e) => {
                magicManager = e.instance;
            });

            // UpdateSliderValues reads converter and module, so both must already be set when this
            // listener fires.
            EventBus.Instance.AddListener<ProviderRequestAsync<DiamondsManager>>(this, (ProviderRequestAsync<DiamondsManager> e) => {
                diamondsManager = e.instance;
                UpdateSliderValues();
            });

            AddListeners();

            canvasContainer = GetComponentInParent<Canvas>().GetComponent<RectTransform>();
        }

        private void LateUpdate()
        {
            if (sliderMoved)
            {
                sliderMoved = false;
                CheckMovableContainer();
            }
        }

        private void AddListeners()
        {
            EventBus.Instance.AddListener<CurrencyQuantityHasBeenUpdated<Currency.Diamonds>>(this, AtDiamondsUpdated);
            EventBus.Instance.AddListener<PurchaseStart>(this, (PurchaseStart e) => {
                diamondsValueBeforePurchase = 0;
                diamondsValueAfterPurchase = 0;
                DisableSlider();
                StopAnimations();
                purchaseRunning = true;
            });

            EventBus.Instance.AddListener<PurchaseEnd>(this, (PurchaseEnd e) => {
                // A canceled or failed purchase ends the running state here; a success keeps it
                // until a diamond or magic animation finishes.
                if (e.result == PurchaseResult.canceled || e.result == PurchaseResult.failed)
                {
                    purchaseRunning = false;
                    UpdateSliderValues();
                }
                else
                {
                    UpdateSliderValues();
                }
            });

            EventBus.Instance.AddListener<ShopChannel.CurrencyAnimationFinished<Currency.Magic>>(this, AtMagicAnimationFinished);
            EventBus.Instance.AddListener<ShopChannel.CurrencyAnimationFinished<Currency.Diamonds>>(this, AtDiamondsAnimationFinished);
            // Closing the help bubble restarts animations only if the button is interactable and
            // AnimationShouldPlay agrees.
            EventBus.Instance.AddListener<ShopHelpBubbleClicked>(this, (ShopHelpBubbleClicked e) => {
                if (e.open)
                {
                    StopAnimations();
                }
                else if (AnimationShouldPlay() && convertButton.interactable)
                {
                    StartAnimations();
                }
            });
        }

        private void AtDiamondsUpdated(CurrencyQuantityHasBeenUpdated<Currency.Diamonds> e)
        {
            diamondsValueBeforePurchase = e.oldValue;
            diamondsValueAfterPurchase = e.newValue;
            UpdateSliderValues();
        }

        private void AtMagicAnimationFinished(ShopChannel.CurrencyAnimationFinished<Currency.Magic> e)
        {
            purchaseRunning = false;
            UpdateSliderValues();
        }

        private void AtDiamondsAnimationFinished(ShopChannel.CurrencyAnimationFinished<Currency.Diamonds> e)
        {
            purchaseRunning = false;
            UpdateSliderValues();
        }

        protected void UpdateSliderValues()
        {
            int currentDiamonds = diamondsManager.GetAvailableCurrency();
            int maxMagic = converter.GetMaximumConvertableValue(currentDiamonds);

            // Below the minimum, the range is forced to 0..1 at 0, so the shown cost and magic are
            // both 0 and the description is hidden.
            if (currentDiamonds < module.conversion_min_value.AsInt)
            {
                SetSliderSettings(0, 1);
                sliderValue = (int)slider.minValue;

                if (!purchaseRunning)
                {
                    DisableSlider();
                    StopAnimations();
                }
                conversionDescriptionContainer.SetActive(false);
            }
            else
            {
                if (!purchaseRunning)
                {
                    if (AnimationShouldPlay())
                    {
                        StartAnimations();
                    }
                    EnableSlider();
                }
                conversionDescriptionContainer.SetActive(true);
                if (maxMagic == 1)
                {
                    SetSliderSettings(0, 1);
                }
                else
                {
                    // The maximum is the most magic the converter allows for current diamonds.
                    SetSliderSettings(0, converter.GetMaximumConvertableValue(currentDiamonds));
                }
                // The slider starts at its maximum, so by default the whole convertible amount is
                // offered.
                sliderValue = (int)slider.maxValue;
            }

            UpdateConvertDetails(MagicToDiamonds(sliderValue), sliderValue);
            sliderMoved = true;
        }

        protected void UpdateConvertDetails(int diamonds, int magic)
        {
            diamondsQuantityText.text = diamonds.ToString();
            magicQuantityText.text = magic.ToString();

            if (!purchaseRunning)
            {
                // With 0 magic selected, the convert button is disabled even when the slider is
                // enabled.
                if (magic == 0)
                {
                    convertButton.interactable = false;
                    StopAnimations();
                }
                else
                {
                    convertButton.interactable = true;
                    if (AnimationShouldPlay())
                    {
                        StartAnimations();
                    }
                }
            }
        }

        protected override void OnConvertButtonPressed()
        {
            // The description box's position is published as the animation origin before
            // converting.
            EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<Currency.Magic>(conversionDescriptionMovableContainer.position, false, true));
            DisableSlider();
            StopAnimations();
            purchaseRunning = true;
            // The converter receives the diamond cost, not the magic count.
            converter.Convert(MagicToDiamonds(sliderValue));
        }

        protected override void OnSliderValueChanged(int value)
        {
            UpdateConvertDetails(MagicToDiamonds(value), value);
            sliderMoved = true;
        }

        protected int MagicToDiamonds(int magic)
        {
            // The rate is treated as magic per diamond. For example, a rate of 0.5 makes 3 magic
            // cost 6 diamonds, and a rate of 0.3 makes 1 magic cost round(3.33), which is 3.
            return Mathf.RoundToInt(magic * (1.0f / module.conversion_rate.AsFloat));
        }

        private void CheckMovableContainer()
        {
            // Example: for a canvas 1000 wide with a margin of 10, maxWidth is 500 - 50 = 450. A
            // box 200 wide has boxWidth 100, so at x = 400 its right edge is 500, and the offset
            // is -50.
            float maxWidth = canvasContainer.rect.width / 2 - canvasContainer.rect.width * (movableContainerMarginPercentage / 200);
            float boxWidth = conversionDescriptionMovableContainer.rect.width / 2;

            // The box is reset to its anchor before measuring, so earlier offsets do not add up.
            conversionDescriptionMovableContainer.localPosition = Vector3.zero;
            Vector3 posInCanvas = canvasContainer.InverseTransformPoint(conversionDescriptionMovableContainer.position);

            float offset = 0.0f;
            if (posInCanvas.x - boxWidth < -maxWidth)
            {
                offset = -maxWidth - (posInCanvas.x - boxWidth);
            }
            else if (posInCanvas.x + boxWidth > maxWidth)
            {
                offset = maxWidth - (posInCanvas.x + boxWidth);
            }
            Vector3 pos = conversionDescriptionMovableContainer.localPosition;
            pos.x = offset;
            conversionDescriptionMovableContainer.localPosition = pos;
        }

        private bool AnimationShouldPlay()
        {
            int diamonds = diamondsManager.GetAvailableCurrency();

            // Animations play when magic is 0 and diamonds reach the minimum, or when the last
            // update crossed the minimum from below with both values non-zero.
            if ((magicManager.GetAvailableCurrency() == 0 && diamonds >= module.conversion_min_value.AsInt) ||
                (diamondsValueBeforePurchase != 0 && diamondsValueAfterPurchase != 0 &&
                diamondsValueBeforePurchase < module.conversion_min_value.AsInt &&
                diamondsValueAfterPurchase >= module.conversion_min_value.AsInt))
            {
                return true;
            }
            return false;
        }
    }
}
