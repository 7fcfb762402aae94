/*
 * Extends a running game's narrow-loss timer by an amount read from the SKU. Consume subscribes to
 * the tournament-manager provider request and unsubscribes at once; the flag check right after
 * relies on the handler having run inside AddListener. AtTournamentManager finds the local
 * player's board, or falls back to the Klondike user board, and publishes StartNarrowLossTimer
 * with quantity on that board's bus. TryParseValues reads the amount from the fifth SKU token.
 */
using System;
using AlraVex;
using Jalbelio.Currencies;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using UnityEngine;

namespace DRADAFEN
{
    public class InGameTimeProduct : IAPProduct
    {
        /// <summary>
        /// Position 3 is read past and position 4 holds the amount, so an SKU needs at least five
        /// tokens.
        /// </summary>
        public const int SKU_INDEX_EXTRA_TIME = 3;
        public const int SKU_INDEX_EXTRA_TIME_AMOUNT = 4;

        /// <summary>
        /// Set by AtTournamentManager and checked by Consume. It is not cleared in this class, so
        /// once a delivery has happened it stays true.
        /// </summary>
        protected bool AtTournamentManagerCalled;
        
        public InGameTimeProduct(string name = "") : base(name)
        {
            currencyName = CurrencyName.InGameTime;
        }

        public override void Consume(PurchaseResult purchaseResult)
        {
            // Canceled and failed return before any lookup; every other result extends the timer.
            if (purchaseResult == PurchaseResult.failed || purchaseResult == PurchaseResult.canceled)return;
            EventBus.Instance.AddListener<ProviderRequestAsync<BaseTournamentManager>>(this, AtTournamentManager);
            EventBus.Instance.RemoveListener<ProviderRequestAsync<BaseTournamentManager>>(this, AtTournamentManager);
            // If no provider answered during AddListener, the purchase cannot be consumed and an
            // exception is thrown.
            if (!AtTournamentManagerCalled)
            {
                throw new UnityException("InGameTimeProduct did not received a TournamentManager");
            }
        }

        public void AtTournamentManager(ProviderRequestAsync<BaseTournamentManager> ev)
        {
            AtTournamentManagerCalled = true;
            // The provided instance is cast to TournamentManager, so a different
            // BaseTournamentManager subtype throws InvalidCastException here.
            var player = ((TournamentManager) ev.instance).GetLocalPlayer();
            // Fallback order: the local player's board first, then the Klondike game's user board,
            // and otherwise an exception.
            if (player != null && player.gameData.board != null)
            {
                player.gameData.board.myBus.Publish(new BoardChannel.StartNarrowLossTimer(quantity));
            }
            else if (GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.GetUserBoard() != null)
            {
                GameKlondikeBase.Instance.GetUserBoard().myBus.Publish(new BoardChannel.StartNarrowLossTimer(quantity));
            }
            else
            {
                throw new UnityException("InGameTimeProduct cannot consume, no tournament started?");
            }
        }

        public int GetExtraTimeAmount()
        {
            return quantity;
        }

        public static bool TryParseValues(string[] skuTokens, out int quantity)
        {
            if (skuTokens == null || skuTokens.Length == 0)
            {
                quantity = -1;
                return false;
            }
            try
            {
                quantity = -1;
                int counter = 0;
                foreach (string sku_token in skuTokens)
                {
                    // Example: tokens {"a","b","c","d","30"} give quantity 30. With only four
                    // tokens the loop never reaches position 4 and the method returns false.
                    switch (counter)
                    {
                        case SKU_INDEX_EXTRA_TIME:
                            break;
                        case SKU_INDEX_EXTRA_TIME_AMOUNT:
                            quantity = Int32.Parse(sku_token);
                            break;
                    }

                    counter++;
                }

                // -1 marks that no amount was found, so a parsed "-1" is rejected as well.
                if (quantity == -1)
                {
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.Warn("Could not parse as InGameTimeProduct! " + e.Message);
                quantity = -1;
                return false;
            }
        }

        public static bool TryParse(string sku, string[] skuTokens, out InGameTimeProduct product)
        {
            if (skuTokens == null || skuTokens.Length == 0)
            {
                product = null;
                return false;
            }

            // The product is built before parsing so quantity can serve as the out target. The
            // product is set to null on failure.
            product = new InGameTimeProduct(sku);

            if (TryParseValues(skuTokens, out product.quantity))
            {
                return true;
            }

            product = null;
            return false;
        }
    }
}
