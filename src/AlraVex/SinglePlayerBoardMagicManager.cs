/*
 * Magic manager for a single-player board. It re-checks the magic button state when a game starts
 * and after each pile-to-pile move, and charges one Magic unit when a local player's move came
 * from magic. Once auto-win begins, it publishes a Disabled magic state on the board bus.
 */
using static Jalbelio.Currencies.Currency;
using UnityEngine;
using Jalbelio.Currencies;
using Jalbelio.Events;

namespace AlraVex
{
    public class SinglePlayerBoardMagicManager : UserBoardMagicManager
    {
        public SinglePlayerBoardMagicManager() { }

        public override void AttachListeners()
        {
            base.AttachListeners();
            // Auto-win arrives on the board's own bus, while game start arrives on the global bus.
            board.myBus.AddListener<BoardChannel.AutoWin>( this, AtAutoWin );
            EventBus.Instance.AddListener<GameChannel.StartGame>( this, AtStartGame );
        }
        protected override void AtAfterCardReachedDestination( BoardChannel.AfterCardsReachedDestination e ) { }

        protected override void AtMoveCardsFromPileToPile( BoardChannel.MoveCardsFromPileToPile e )
        {
		    CheckMagicButtonState();
            // Currency is spent only when all three conditions hold; the -1 change is published on
            // the global bus with the in-game source.
            if(board.player != null &&
                board.player.isLocalPlayer &&
                e.moveCardSource == BoardChannel.MoveCardSource.MAGIC)
			    EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Magic>(-1, CurrencyUpdateSource.InGame));

        }
        
        protected void AtStartGame( GameChannel.StartGame e )
        {
		    CheckMagicButtonState();
        }
        
        protected void AtAutoWin( BoardChannel.AutoWin e )
        {
            board.myBus.Publish( new BoardChannel.MagicStateEvent( MagicPowerUp.MagicState.Disabled ) ); // Disable powerup
        }
    }
}
