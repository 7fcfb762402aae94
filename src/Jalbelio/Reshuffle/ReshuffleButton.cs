/*
 * Drives the reshuffle button on the game screen. Clicking it opens the reshuffle shop, its text
 * shows the player's reshuffle count, and it plays a hint animation when the board asks for one.
 * Init must be called first to wire the click and the global event-bus listeners. The StartGame
 * event then supplies the board's bus, where listeners for auto-win, magic state and hint
 * start/cancel are added. BeforeStopGame or AutoWin removes listeners from both buses, so
 * afterwards only Init or ResetGlobalListeners subscribes again.
 */
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.BoardV2;
using Jalbelio.Currencies;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Jalbelio.Reshuffle
{
    [RequireComponent(typeof(Button))]
    public class ReshuffleButton : LanmeLia
    {
        public Button button;
        public GameObject defaultContainer;
        public Text quantityText;
        public Animator quantityAnimator;
        public string startQuantityAnimationTrigger = "CurrencyIn";
        public string stopQuantityAnimationTrigger = "CurrencyInFinished";
        /// <summary>
        /// Set when a shop or leaderboard reward raises the count, so the text waits for the
        /// currency fly-in animation to finish.
        /// </summary>
        protected bool waitForInAnimation;
        protected ThrottleCallback clickAction;
        protected ReshuffleMHModule module;
        protected IEventBus boardBus;
        /// <summary>
        /// Set by ForceSetState(false); while true, magic-state events can no longer change
        /// interactability.
        /// </summary>
        protected bool disabledByMenuBar;
        /// <summary>
        /// Gates hint animations. It is cleared while a reshuffle shop or reshuffle modal is open
        /// or the game is stopping, and set again when they close or a game starts.
        /// </summary>
        protected bool shouldAnimateHint = true;
        /// <summary>
        /// Reported to the cancel callback, so callers learn whether a hint was actually
        /// interrupted.
        /// </summary>
        protected bool hintAnimationRunning;
        
        private void Start()
        {
            base.Start();
        }

        public void Init()
        {
            module = LanmeLia.GetMHModule<ReshuffleMHModule>();
            if (button == null)
            {
                button = GetComponent<Button>();
            }
            // Clears earlier click handlers so that repeated Init calls do not stack click
            // listeners on the button.
            button.onClick.RemoveAllListeners();
            // The click opens the reshuffle shop modal and turns off hints until a shop modal
            // finishes or a new game starts. The 0.15 s throttle time is assigned after
            // construction.
            clickAction = new ThrottleCallback(delegate
            {
                EventBus.Instance.Publish(new Navigation.NavigationChannel.Open(new AlraVex.DrabeLia.ReshuffleShopScreen(Navigation.Manager.ScreenType.Modal), DRADAFEN.ShopType.defaultReshuffleShop));
                shouldAnimateHint = false;
            }, "ReshuffleTouchInput");
            defaultContainer.SetActive(value: true);
            clickAction.throttleTime = 0.15f;
            button.onClick.AddListener(delegate
            {
                clickAction.Trigger();
            });
            AddListeners();
            disabledByMenuBar = false;
        }

        /// <summary>
        /// Writes only when the value changes. A null button is ignored.
        /// </summary>
        public void SetInteractable(bool isInteractable)
        {
            if (button != null && button.interactable != isInteractable)
            {
                button.interactable = isInteractable;
            }
        }

        private void SetQuantityText(int newValue)
        {
            quantityText.text = newValue.ToString();
        }

        private void AddListeners()
        {
            // Asks the currency system for the current count through a callback, so the text is
            // seeded at once instead of waiting for an update event. The timestamp is ignored.
            EventBus.Instance.Publish(new CurrenciesChannel.GetAvailableCurrency<Currency.Reshuffle>(delegate(int rehshuffles, int timestamp)
            {
                SetQuantityText(rehshuffles);
            }));
            EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtGameStart);
            EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
            EventBus.Instance.AddListener<CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Reshuffle>>(this, AtQuantityUpdate);
            EventBus.Instance.AddListener<CurrenciesChannel.SetAvailableCurrencyByName>(this, AtQuantityForcedToValue);
            EventBus.Instance.AddListener<ShopChannel.CurrencyAnimationFinished<Currency.Reshuffle>>(this, AtCurrencyAnimationFinished);
            EventBus.Instance.AddListener<ShopChannel.ShopModalOpened>(this, AtShopModalOpened);
            EventBus.Instance.AddListener<ShopChannel.ShopModalFinished>(this, AtShopModalFinished);
            EventBus.Instance.AddListener<CurrenciesChannel.CurrencyQuantityVisualUpdate<Currency.Reshuffle>>(this, AtVisualQuantityUpdate);
            EventBus.Instance.AddListener<ReshuffleChannel.ReshuffleModalOpened>(this, AtReshuffleModalOpened);
            EventBus.Instance.AddListener<ReshuffleChannel.ReshuffleModalClosed>(this, AtReshuffleModalClosed);
        }

        private void AtGameStart(GameChannel.StartGame e)
        {
            shouldAnimateHint = true;
            boardBus = e.boardBus;
            AddBoardListeners();
        }

        private void AtBeforeStopGame(GameChannel.BeforeStopGame e)
        {
            shouldAnimateHint = false;
            button.interactable = false;
            AnimationHelper.StartAllAnimationsInChildren(base.gameObject, "Stop");
            RemoveListeners();
        }

        /// <summary>
        /// Example: +3 from Shop sets waitForInAnimation and leaves the text unchanged. +3 from
        /// Debug, or any decrease, updates the text immediately.
        /// </summary>
        private void AtQuantityUpdate(CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Reshuffle> e)
        {
            if (e.GetDifference() > 0 && (e.source == CurrencyUpdateSource.Shop || e.source == CurrencyUpdateSource.LeaderboardReward))
            {
                waitForInAnimation = true;
            }
            else
            {
                SetQuantityText(e.newValue);
            }
        }

        private void AtQuantityForcedToValue(CurrenciesChannel.SetAvailableCurrencyByName e)
        {
            if (e.currency == CurrencyName.Reshuffle)
            {
                SetQuantityText(e.quantity);
            }
        }

        /// <summary>
        /// The new count from AtQuantityUpdate was never stored, so it is requested again here. The
        /// "in" trigger fires now and the "finished" trigger fires 0.75 s later. Without a pending
        /// reward, only the finished trigger is set.
        /// </summary>
        private void AtCurrencyAnimationFinished(ShopChannel.CurrencyAnimationFinished<Currency.Reshuffle> e)
        {
            if (waitForInAnimation)
            {
                waitForInAnimation = false;
                quantityAnimator.SetTrigger(startQuantityAnimationTrigger);
                Sequence sequence = DOTween.Sequence();
                sequence.AppendInterval(0.75f);
                sequence.AppendCallback(delegate
                {
                    quantityAnimator.SetTrigger(stopQuantityAnimationTrigger);
                });
                sequence.Play();
                EventBus.Instance.Publish(new CurrenciesChannel.GetAvailableCurrency<Currency.Reshuffle>(delegate(int rehshuffles, int timestamp)
                {
                    SetQuantityText(rehshuffles);
                }));
            }
            else
            {
                quantityAnimator.SetTrigger(stopQuantityAnimationTrigger);
            }
        }

        private void AtShopModalOpened(ShopChannel.ShopModalOpened e)
        {
            // Only the reshuffle shop suppresses hints, while AtShopModalFinished re-enables them
            // for the menu shop as well.
            if (e.shopModel.GetShopType() == DRADAFEN.ShopType.defaultReshuffleShop)
            {
                shouldAnimateHint = false;
                quantityAnimator.SetTrigger(stopQuantityAnimationTrigger);
            }
        }

        private void AtShopModalFinished(ShopChannel.ShopModalFinished e)
        {
            if (e.shopModel.GetShopType() == DRADAFEN.ShopType.defaultReshuffleShop || e.shopModel.GetShopType() == DRADAFEN.ShopType.menuShop)
            {
                shouldAnimateHint = true;
            }
        }

        private void AtReshuffleModalOpened(ReshuffleChannel.ReshuffleModalOpened e)
        {
            shouldAnimateHint = false;
        }

        private void AtReshuffleModalClosed(ReshuffleChannel.ReshuffleModalClosed e)
        {
            shouldAnimateHint = true;
        }

        /// <summary>
        /// Plays only the "in" trigger; the text is left to the quantity handlers.
        /// </summary>
        private void AtVisualQuantityUpdate(CurrenciesChannel.CurrencyQuantityVisualUpdate<Currency.Reshuffle> e)
        {
            quantityAnimator.SetTrigger(startQuantityAnimationTrigger);
        }

        private void AddBoardListeners()
        {
            boardBus.AddListener<BoardChannel.AutoWin>(this, AtAutoWin);
            boardBus.AddListener<BoardChannel.MagicStateEvent>(this, AtMagicStateEvent);
            boardBus.AddListener<BoardV2Channel.AnimateReshuffleButtonHint>(this, AtAnimateReshuffleButtonHint);
            boardBus.AddListener<BoardV2Channel.CancelReshuffleButtonHint>(this, AtCancelReshuffleButtonHint);
        }

        private void AtAutoWin(BoardChannel.AutoWin e)
        {
            SetInteractable(isInteractable: false);
            RemoveListeners();
        }

        private void AtMagicStateEvent(BoardChannel.MagicStateEvent e)
        {
            // Keeps a menu-bar disable from being undone by the board's magic state changes.
            if (disabledByMenuBar)
            {
                return;
            }
            // Interactable only while the magic state is Enabled; every other state disables the
            // button.
            SetInteractable(e.state == MagicPowerUp.MagicState.Enabled);
        }

        /// <summary>
        /// Publishes HintAnimationStart on the board bus with this button's object, then starts the
        /// children's hint animations.
        /// </summary>
        protected void AtAnimateReshuffleButtonHint(BoardV2Channel.AnimateReshuffleButtonHint e)
        {
            if (shouldAnimateHint)
            {
                hintAnimationRunning = true;
                boardBus.Publish(new BoardChannel.HintAnimationStart(HintPowerUp.HintType.Reshuffle, base.gameObject));
                AnimationHelper.StartAllAnimationsInChildren(base.gameObject, "StartHintAnimation");
            }
        }

        /// <summary>
        /// Nothing in this class calls this. The null check covers calls after RemoveListeners has
        /// cleared boardBus.
        /// </summary>
        public void AtHintAnimationFinished()
        {
            hintAnimationRunning = false;
            if (boardBus != null)
            {
                boardBus.Publish(new BoardChannel.HintAnimationFinish(HintPowerUp.HintType.Reshuffle, base.gameObject));
            }
        }

        protected void AtCancelReshuffleButtonHint(BoardV2Channel.CancelReshuffleButtonHint e)
        {
            // The flag is captured before it is reset, so the callback receives whether a hint was
            // running at cancel time.
            bool arg = hintAnimationRunning;
            AnimationHelper.StartAllAnimationsInChildren(base.gameObject, "Stop");
            hintAnimationRunning = false;
            e.callback?.Invoke(arg);
        }

        /// <summary>
        /// Re-subscribes only the global listeners. Board-bus listeners come back on the next
        /// StartGame.
        /// </summary>
        public void ResetGlobalListeners()
        {
            EventBus.Instance.RemoveAllListeners(this);
            AddListeners();
        }

        /// <summary>
        /// Passing false disables the button and locks it against magic-state changes. Passing true
        /// re-enables it and lifts the lock.
        /// </summary>
        public void ForceSetState(bool newState)
        {
            SetInteractable(newState);
            disabledByMenuBar = !newState;
        }

        private void RemoveListeners()
        {
            EventBus.Instance.RemoveAllListeners(this);
            if (boardBus != null)
            {
                boardBus.RemoveAllListeners(this);
            }
            // Clearing the reference makes AtHintAnimationFinished skip publishing to a board that
            // is no longer followed.
            boardBus = null;
        }
    }
}
