/*
 * Runs the magic action on a solitaire board. A magic event from the board bus either opens a
 * convert-during-round screen or asks the currency system whether the player holds magic; with
 * magic it becomes one or two magic move payloads. The class is also a move validator and
 * listener. ValidateMove fills a magic payload with the chosen card and its source and destination
 * piles, AtValidMove takes one magic from the balance for local player input, and
 * AtAnimationFinished releases the input lock that SendMagicPayload took.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Jalbelio.BoardV2.Magic;
using Jalbelio.Currencies;
using static Jalbelio.Currencies.Currency;
using Jalbelio.Events;
using Jalbelio.Navigation;
using DRADAFEN;
using AlraVex;
using UnityEngine;

namespace Jalbelio.BoardV2.Magic
{
    public class MagicManagerBoardV2 : SolitaireBoardComponent, IMoveCallbackListener, IMoveValidator
    {
        /// <summary>
        /// Gap in seconds between the two magic moves that UseMagicTwice schedules.
        /// </summary>
        protected const float useMagicTwiceDelay = 0.5f;

        public MagicManagerBoardV2(SolitaireBoardModel boardModel) : base(boardModel)
        {
            // Listening starts at construction and lasts until CustomRelease removes this object
            // from both buses.
            AttachEventsListeners();
        }

        public void AttachEventsListeners()
        {
            myBoard.myBus.AddListener<BoardV2Channel.MagicActionEvent>(this, AtMagicActionEvent);
        }

        protected virtual void AtMagicActionEvent(BoardV2Channel.MagicActionEvent e)
        {
            // This runs only when the currency system answers the check below. With magic it
            // chooses a double or single use; without, it only logs a warning.
            var callback = new CurrenciesChannel.UserHasCurrency((bool hasMagic) =>
            {
                if (hasMagic)
                {
                    if (e.drawTwoCards == true)
                    {
                        UseMagicTwice(e.magicAnimationStyle, e.doNotConsumeMagic);
                    }
                    else
                    {
                        UseMagic(e.magicAnimationStyle, e.doNotConsumeMagic);
                    }
                }
                else
                {
                    Logger.Warn("AtMagicActionEvent did nothing!");
                }
            });

            // The shop manager comes from a sticky provider request, and is non-null at the check
            // below only if the listener is invoked while AddListener runs.
            IShopManager shopManager = null;
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<IShopManager>>(this, (StickyChannel.ProviderRequestAsync<IShopManager> ev) =>
            {
                shopManager = ev.instance;
            });

            // When the convert shop can open, that screen opens instead and the currency check is
            // never published, so no magic is used for this event.
            if(shopManager != null && shopManager.CanOpenConvertShopDuringRound())
            {
                EventBus.Instance.Publish(new NavigationChannel.Open(new AlraVex.DrabeLia.ConvertDuringRoundScreen(Navigation.Manager.ScreenType.Modal), ShopType.convertDuringRound));
            }
            else
            {
                EventBus.Instance.Publish(new CurrenciesChannel.CheckAvailableCurrency<Jalbelio.Currencies.Currency.Magic>(callback));
            }
        }

        /// <summary>
        /// Direct sends the payload at once. FromMagicButton first finds the target card so the
        /// button animation can head for its view, and sends nothing when no card qualifies.
        /// </summary>
        protected void UseMagic(BoardV2Channel.MagicActionEvent.MagicAnimationStyle animationStyle, bool freeMagic, float startDelay = 0f)
        {
            switch (animationStyle)
            {
                case BoardV2Channel.MagicActionEvent.MagicAnimationStyle.Direct:
                    {
                        SendMagicPayload(freeMagic, startDelay);
                        break;
                    }
                case BoardV2Channel.MagicActionEvent.MagicAnimationStyle.FromMagicButton:
                    {
                        var cardForMagic = GetCardForMagic();
                        if (cardForMagic == null)
                        {
                            return;
                        }
                        var pos = myBoardView.GetCardView(cardForMagic).transform.position;
                        // The button animation's duration becomes the payload's start delay, so
                        // the card move waits for the button animation, which is started right
                        // after the payload is handed to the board.
                        EventBus.Instance.Publish(new BoardV2Channel.GetMagicButtonUseAnimationDuration((float animationDuration) =>
                        {
                            SendMagicPayload(freeMagic, animationDuration);
                            EventBus.Instance.Publish(new BoardV2Channel.StartMagicButtonUseMagicAnimation(pos, () =>
                            {
                            }));
                        }));
                        break;
                    }
            }

        }

        /// <summary>
        /// Inputs are locked with the payload itself as owner, and AtAnimationFinished unlocks them
        /// with the same payload when the move animation ends.
        /// </summary>
        protected virtual void SendMagicPayload(bool freeMagic, float startDelay)
        {
            MovePayload payload = null;
            if (freeMagic)
            {
                payload = MovePayload.FreeMagic();
            }
            else
            {
                payload = MovePayload.Magic();
            }
            myBoard.managers.inputBlocker.LockAllItems(payload);
            // The delay is set before ProcessMovePayload so the move is processed with it.
            payload.animationStartDelay = startDelay;
            myBoard.ProcessMovePayload(payload);

        }

        /// <summary>
        /// A DOTween sequence sends a Magic payload, waits useMagicTwiceDelay (0.5 s), then sends a
        /// FreeMagic payload; AtValidMove charges only the first, so the pair costs one magic.
        /// </summary>
        protected void UseMagicTwice(BoardV2Channel.MagicActionEvent.MagicAnimationStyle animationStyle, bool freeMagic)
        {
            var seq = DOTween.Sequence();
            // The id lets DOTween address this sequence by name.
            seq.id = "use_magic_twice"; 
            
            seq.AppendCallback(() =>
            {
                UseMagic(animationStyle, false);
            });

            seq.AppendInterval(useMagicTwiceDelay);

            seq.AppendCallback(() =>
            {
                UseMagic(animationStyle, true);
            });

            seq.Play();
        }

        public void AttachListeners(MovePayload movePayload)
        {
            // Before the deal is done, or for moves from a network player, no callbacks are
            // attached, so such moves neither charge magic nor unlock input here.
            if (!GameKlondikeBase.Instance.dealWasDone || movePayload.moveCardSource == MovePayload.Source.NetworkPlayer)
            {
                return;
            }
            movePayload.validCallback += AtValidMove;
            movePayload.animationFinished += AtAnimationFinished;
        }

        /// <summary>
        /// Non-magic moves always pass. A magic move fails only when no tableau card is face down;
        /// otherwise its cards, piles and indices are overwritten, and the destination index is the
        /// destination's current count, so the card lands on top.
        /// </summary>
        public bool ValidateMove(MovePayload movePayload)
        {
            if (movePayload.moveCardType == MovePayload.Type.Magic || movePayload.moveCardType == MovePayload.Type.FreeMagic)
            {
                if (CanUseMagic() == false)
                {
                    return false;
                }

                var magicCard = GetCardForMagic();
                var source = GetSourcePileForMagicCard(magicCard);
                var destination = GetDestinationPileForMagicCard(magicCard, source);

                movePayload.cards = new List<Card>() { magicCard };
                movePayload.source = source;
                movePayload.destination = destination;
                movePayload.sourceCardIndex = movePayload.source.GetCardIndex(movePayload.cards[0]);
                movePayload.destinationCardIndex = movePayload.destination.cards.Count;

                return true;
            }
            return true;
        }

        protected virtual void AtValidMove(MovePayload movePayload)
        {
            // Only the local player's own input is charged.
            if (!myBoard.player.isLocalPlayer)
            {
                return;
            }
            if (movePayload.moveCardSource == MovePayload.Source.PlayerInput)
            {
                if (movePayload.moveCardType == MovePayload.Type.Magic)
                {
                    // Only the paid Magic type lowers the balance, by exactly one; FreeMagic costs
                    // nothing.
                    EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Jalbelio.Currencies.Currency.Magic>(-1, CurrencyUpdateSource.InGame));
                }

                if (movePayload.moveCardType == MovePayload.Type.FreeMagic)
                {
                }
            }
        }

        protected virtual void AtAnimationFinished(MovePayload movePayload)
        {
            // Pairs with LockAllItems in SendMagicPayload, using the same payload as the lock
            // owner.
            if ((movePayload.moveCardType == MovePayload.Type.Magic || movePayload.moveCardType == MovePayload.Type.FreeMagic))
            {
                myBoard.managers.inputBlocker.UnlockAllItems(movePayload);
            }
        }

        // Useful methods
        public bool CanUseMagic()
        {
            // True while at least one tableau card is face down; a count of 0 gives false.
            var downTableauCardCount = myBoard.boardController.boardState.TableauCardCount(Card.Face.Down);
            return downTableauCardCount > 0;
        }

        protected Pile GetSourcePileForMagicCard(Card card)
        {
            return myBoard.boardController.boardState.GetPileForCard(card);
        }

        /// <summary>
        /// A playing card goes to the first foundation that accepts it, or to the discard pile if
        /// none does. A light card stays in its own pile, and any other card type gives null.
        /// </summary>
        protected virtual Pile GetDestinationPileForMagicCard(Card card, Pile sourcePile)
        {
            Pile destinationPile = null;

            switch (card.cardType)
            {
                case Card.Type.PlayingCard:
                    var foundations = myBoard.boardController.boardState.GetFoundations();
                    var cardFace = card.face;
                    // The card is judged as if face up, and its original face is put back right
                    // after the foundation loop.
                    card.face = Card.Face.Up;

                    foreach (var foundation in foundations)
                    {
                        if(myBoard.boardController.cardRules.CanAddCards( new List<Card>(){card} , sourcePile, foundation))
                        {
                            destinationPile = foundation;
                            break;
                        }
                    }

                    card.face = cardFace;

                    if (destinationPile == null)
                    {
                        destinationPile = myBoard.boardController.boardState.GetDiscardPile();
                    }
                    break;
                case Card.Type.LightCard:
                    destinationPile = sourcePile;
                    break;
            }

            return destinationPile;
        }

        /// <summary>
        /// Picks the lowest-valued blocked playing card that is not its pile's top card. Example:
        /// pile A blocks 5 then 2 with 2 on top, and pile B blocks 7; 5 is taken, 2 is skipped as a
        /// top card, and 7 is not lower, so 5 wins.
        /// </summary>
        protected virtual Card GetCardForMagic()
        {
            Card result = null;
            Card fallback = null;
            var tableauPiles = myBoard.boardController.boardState.GetTableauPiles();

            foreach (var pile in tableauPiles)
            {
                var cards = pile.GetBlockedCards();
                foreach (var card in cards)
                {
                    // The first valid light card seen is kept as fallback, even if a playing card
                    // is found later; it is returned only when no playing card qualifies.
                    if (card.AsLightCard != null && fallback == null && card.IsValid)
                    {
                        fallback = card;
                    }
                    if (card.AsPlayingCard == null)
                    {
                        continue;
                    }
                    // The strict comparison keeps the earlier card when values tie.
                    if (result == null || (int)result.AsPlayingCard.value > (int)card.AsPlayingCard.value)
                    {
                        if (card == pile.GetLastCard())
                        {
                            continue;
                        }
                        result = card;
                    }
                }
            }

            if (result != null)
            {
                return result;
            }
            return fallback;
        }

        protected override void CustomRelease()
        {
            // Clears both the board bus and the global bus, which hold this object's listeners.
            myBoard.myBus.RemoveAllListeners(this);
            EventBus.Instance.RemoveAllListeners(this);
        }
    }
}
