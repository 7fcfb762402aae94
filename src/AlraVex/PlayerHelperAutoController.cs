/*
 * Sets up automatic play for one player. It zeroes the sent-to-foundation count, caches the player
 * and its board, picks a hint-strategy controller and switches itself on.
 */
using UnityEngine;
using Jalbelio.Solitaire;
using Jalbelio.Base;
using AlraVex;
using Jalbelio.Framework.Modules;

namespace AlraVex
{
    public class PlayerHelperAutoController : PlayerAutoController
    {
        public PlayerHelperAutoController( Player player, PlayerAutoHintStrategyOptions options )
        {
            cardsSentToFoundation = 0;  // to count the cards the auto player has sent to foundation

            this.player = player;
            board = player.gameData.board;

            // Start auto-play functionality
            if( !options.doExtraMoves )
            {
                // Both variants get this controller, the player's hint strategy manager and the
                // same options; only doExtraMoves decides which one drives play.
                controller = new PlayerAutoHintStrategy( this, player.managers.hintStrategy, options );
            }
            else
            {
                controller = new PlayerAutoHintStrategyExtraMoves( this, player.managers.hintStrategy, options );
            }

            isEnabled = true;
        }
    }
}
