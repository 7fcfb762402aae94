/*
 * Handles magic for the user's board. After every card arrival it refreshes the magic button
 * state, and it charges one magic point when a magic move lands for the local player. A magic
 * action request opens the convert-during-round shop, or, if the player holds magic currency,
 * draws one or two cards. Currency checks go through the global EventBus with callbacks, while
 * button state goes out on the board's own bus.
 */
using DG.Tweening;
using Jalbelio.Currencies;
using Jalbelio.Navigation;
using Jalbelio.Events;
using UnityEngine;

namespace AlraVex
{
    public class UserBoardMagicManager : BoardMagicManager
    {
        public override void AttachListeners()
        {
            base.AttachListeners();
            // These listen on board.myBus rather than the global EventBus.
            board.myBus.AddListener<BoardChannel.AfterCardsReachedDestination>(this, AtAfterCardReachedDestination);
            board.myBus.AddListener<BoardChannel.MoveCardsFromPileToPile>(this, AtMoveCardsFromPileToPile);
        }

        protected virtual void AtAfterCardReachedDestination(BoardChannel.AfterCardsReachedDestination e) {
            // Runs for every arrival, local player or not, so the button is disabled as soon as no
            // card is left for magic.
            CheckMagicButtonState();
            // Only the local (user) player will use his magic points, not clients
            if(board.player != null && board.player.isLocalPlayer) {
                if(e.moveCardSource == BoardChannel.MoveCardSource.MAGIC) {
                    // The cost is taken on arrival rather than on use: a delta of -1 for each
                    // arrival whose source is MAGIC.
                    EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic>(-1, CurrencyUpdateSource.InGame, null));
                }
            }
        }

        protected virtual void AtMoveCardsFromPileToPile(BoardChannel.MoveCardsFromPileToPile e) {

        }

        public override void AtMagicAction(BoardChannel.MagicActionEvent actionEv)
        {
            // All four conditions must hold; otherwise only a warning is logged and no currency
            // check is made.
            if(board.player != null && board.player.isLocalPlayer && CanUseMagic() && GetNextCardForMagic() != null) {
                IShopManager shopManager = null;
                EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<IShopManager>>(this, (StickyChannel.ProviderRequestAsync<IShopManager> ev) =>
                {
                    shopManager = ev.instance;
                });

                // If the listener above has not set shopManager by this point, the normal currency
                // path is taken.
                if (shopManager != null && shopManager.CanOpenConvertShopDuringRound())
                {
                    EventBus.Instance.Publish(new NavigationChannel.Open(new DrabeLia.ConvertDuringRoundScreen(Jalbelio.Navigation.Manager.ScreenType.Modal), DRADAFEN.ShopType.convertDuringRound));
                }
                else
                {
                    // When hasMagic is true, a board with moveWithAnimations first publishes
                    // AnimateMagicButton, then drawTwoCards chooses UseMagicTwice over UseMagic.
                    var hasCurrency = new CurrenciesChannel.UserHasCurrency((hasMagic) =>
                    {
                        if (hasMagic == true)
                        {
                            if(board.moveWithAnimations) {
                                EventBus.Instance.Publish(new BoardChannel.AnimateMagicButton());
                            }
                            if (actionEv.drawTwoCards)
                            {
                                UseMagicTwice();
                            }
                            else
                            {
                                UseMagic();
                            }
                        }
                        else
                        {
                            Logger.Warn("AtMagicAction did nothing. (2)");
                        }
                    });
                    EventBus.Instance.Publish(new CurrenciesChannel.CheckAvailableCurrency<Currency.Magic>(hasCurrency));
                }
            } else {
                Logger.Warn("AtMagicAction did nothing.");
            }
        }

        protected void CheckMagicButtonState() {
            // Enabled or Disabled depends only on whether a next card exists, not on the currency
            // amount.
            if(GetNextCardForMagic() == null) {
                board.myBus.Publish(new BoardChannel.MagicStateEvent(MagicPowerUp.MagicState.Disabled));
            } else {
                board.myBus.Publish(new BoardChannel.MagicStateEvent(MagicPowerUp.MagicState.Enabled));
            }
        }
    }
}
