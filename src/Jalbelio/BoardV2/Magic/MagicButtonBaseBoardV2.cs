/*
 * Turns taps on the magic button into a MagicActionEvent on the board's bus and plays or stops the
 * button's hint animation. Start registers global EventBus listeners, and Init binds the board,
 * creates the click throttle and registers the board-bus listeners, so OnClick does nothing until
 * Init has run. Shop and convert dialogs lock and unlock the Magic input through the board's input
 * blocker, and AtTouch only publishes while that component may be clicked. hintAnimationRunning is
 * set when a hint animation starts and cleared when it finishes or is cancelled, and a cancel
 * reports its previous value back to the board.
 */
using System;
using DG.Tweening;

using Jalbelio.Events;
using Jalbelio.Currencies;

namespace Jalbelio.BoardV2.Magic
{
    [UnityEngine.RequireComponent(typeof(UnityEngine.UI.Button))]
    public class MagicButtonBaseBoardV2 : SolitaireBoardGOComponent
    {
        /// <summary>
        /// When left unset, Start falls back to this button's own GameObject, so the animation
        /// calls always have a target.
        /// </summary>
        public UnityEngine.GameObject hintAnimationTarget;

        /// <summary>
        /// Created once in the first Init; a later Init keeps the existing throttle and its
        /// throttle time.
        /// </summary>
        private ThrottleCallback clickAction;

        /// <summary>
        /// Lets AtCancelMagicButtonHint tell the board whether a hint animation was actually
        /// interrupted.
        /// </summary>
        private bool hintAnimationRunning;

        public BoardV2Channel.MagicActionEvent.MagicAnimationStyle animationStyle = BoardV2Channel.MagicActionEvent.MagicAnimationStyle.FromMagicButton;

        #region Monobehaviour init and destroy and EventSystem
        private void Start()
        {
            base.Start();

            if (hintAnimationTarget == null)
            {
                hintAnimationTarget = gameObject;
            }

            AddListeners();
        }

        private void OnDestroy()
        {
            base.OnDestroy();

            // Both global and board-bus listeners are dropped, so a destroyed button gets no
            // further events from either bus.
            EventBus.Instance.RemoveAllListeners(this);
            RemoveBoardListeners();
        }
        #endregion

        public override void Init(SolitaireBoardModel boardModel)
        {
            myBoard = boardModel;

            // OnClick goes through this throttle, so taps closer together than
            // GetClickThrottleTime (1 second by default) reach AtTouch only as the
            // ThrottleCallback allows.
            if (clickAction == null)
            {
                clickAction = new ThrottleCallback(() =>
                {
                    AtTouch();
                }, "MagicTouchInput");

                clickAction.throttleTime = GetClickThrottleTime();
            }

            AddBoardListeners();
        }

        public void OnClick()
        {
            if (clickAction != null)
            {
                clickAction.Trigger();
            }
        }

        protected virtual float GetClickThrottleTime()
        {
            return 1.0f;
        }



        #region Event hooking
        protected virtual void AddListeners()
        {
            // When the game is stopping, the button detaches from both buses, so events raised
            // during teardown no longer reach it.
            EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, (GameChannel.BeforeStopGame ev) =>
            {
                RemoveListeners();
                RemoveBoardListeners();
            });

            EventBus.Instance.AddListener<ShopChannel.ShopModalOpened>(this, (ShopChannel.ShopModalOpened ev) =>
            {
                // Only listen to blocker after the shop is open, because we lock input in the middle of a magic use, 
                // and we want to see the animation. The button will be before it closes
                myBoard.managers.inputBlocker.LockItem(InputBlocker.BlockedComponent.Magic, this);
            });

            EventBus.Instance.AddListener<ShopChannel.ShopModalFinished>(this, (ShopChannel.ShopModalFinished ev) =>
            {
                myBoard.managers.inputBlocker.UnlockItem(InputBlocker.BlockedComponent.Magic, this);
            });

            EventBus.Instance.AddListener<ShopChannel.ConvertDuringRoundOpened>(this, (ShopChannel.ConvertDuringRoundOpened ev) =>
            {
                // Only listen to blocker after the shop is open, because we lock input in the middle of a magic use, 
                // and we want to see the animation. The button will be before it closes
                myBoard.managers.inputBlocker.LockItem(InputBlocker.BlockedComponent.Magic, this);
            });

            EventBus.Instance.AddListener<ShopChannel.ConvertDuringRoundFinished>(this, (ShopChannel.ConvertDuringRoundFinished ev) =>
            {
                myBoard.managers.inputBlocker.UnlockItem(InputBlocker.BlockedComponent.Magic, this);
            });

            // Spending magic from the shop calls AtTouch directly, bypassing the click throttle,
            // but AtTouch still checks the input blocker.
            EventBus.Instance.AddListener<ShopChannel.UseCurrencyInShop<Currency.Magic>>(this, (e) =>
            {
                AtTouch();
            });

        }

        protected void AddBoardListeners()
        {
            myBoard.myBus.AddListener<BoardV2Channel.AnimateMagicButtonHint>(this, AtAnimateMagicButtonHint);
            myBoard.myBus.AddListener<BoardV2Channel.CancelMagicButtonHint>(this, AtCancelMagicButtonHint);
        }

        protected virtual void AtTouch()
        {
            // Any missing link means no board is running, so the press is only logged.
            if (myBoard == null || myBoard.managers == null || myBoard.myBus == null)
            {
                Logger.Warn("Game is not running but Magic is pressed.");
            }
            else
            {
                // While a shop or convert dialog holds the Magic lock, taps are ignored here.
                if (myBoard.managers.inputBlocker.CanClick(InputBlocker.BlockedComponent.Magic))
                {
                    try
                    {
                       // The style comes from animationStyle, so a scene can set how the magic
                       // action animates without a subclass.
                       myBoard.myBus.Publish<BoardV2Channel.MagicActionEvent>(new BoardV2Channel.MagicActionEvent(false, animationStyle));
                    }
                    catch (Exception exception)
                    {
                        UnityEngine.Debug.LogException(exception);
                    }
                }
            }

        }

        protected virtual void RemoveListeners()
        {
            EventBus.Instance.RemoveAllListeners(this);
        }

        protected void RemoveBoardListeners()
        {
            // Guarded because this can run from OnDestroy or BeforeStopGame before Init has set
            // myBoard.
            if (myBoard != null && myBoard.myBus != null)
            {                
                myBoard.myBus.RemoveAllListeners(this);
            }
        }

        protected void AtAnimateMagicButtonHint(BoardV2Channel.AnimateMagicButtonHint e)
        {
            hintAnimationRunning = true;

            // Announced before the animations start, with this GameObject as the source, so
            // listeners know a magic hint is playing.
            myBoard.myBus.Publish<BoardChannel.HintAnimationStart>(new BoardChannel.HintAnimationStart(HintPowerUp.HintType.Magic, gameObject));

            AnimationHelper.StartAllAnimationsInChildren(hintAnimationTarget, "StartHintAnimation");
        }

        /// <summary>
        /// Must be called when the animation ends so the flag is cleared and HintAnimationFinish is
        /// published.
        /// </summary>
        public void AtHintAnimationFinished()
        {
            hintAnimationRunning = false;

            //Is send from the animation itself.
            myBoard.myBus.Publish<BoardChannel.HintAnimationFinish>(new BoardChannel.HintAnimationFinish(HintPowerUp.HintType.Magic, gameObject));
        }

        protected void AtCancelMagicButtonHint(BoardV2Channel.CancelMagicButtonHint e)
        {
            //Card movements has priority over the hint animation, so we may need to stop it
            //To avoid messing the HintAnimationFinish when a card is moved.

            bool lastHintAnimationRunning = hintAnimationRunning;

            // Sends "Stop" to the animations under the target and clears the flag.
            // AtHintAnimationFinished is not called here, so HintAnimationFinish is not published
            // for a cancelled hint.
            AnimationHelper.StartAllAnimationsInChildren(hintAnimationTarget, "Stop");
            hintAnimationRunning = false;

            //Is used by the game board to wait for the hint animation if necessary
            if (e.callback != null)
            {
                e.callback(lastHintAnimationRunning);
            }
        }


        #endregion
    }
}
