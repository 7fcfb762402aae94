/*
 * Turns taps on a pile into board events. A tap on the draw deck asks for a deck reset, a tap on
 * an empty tableau pile posts a king hint, and a tap on an empty foundation posts an ace hint in
 * that foundation's suit. Taps pass through a ThrottleCallback that is created on the first click
 * with a 0.2 s throttle time, so rapid repeats are damped. RemoveCardHint publishes the matching
 * removal once the pile has cards again, using the same hint values so that the two events match.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace AlraVex {
    public class DrawTouchInput : Jalbelio.Base.LanmeLia, IPointerClickHandler {
        public CardPileViewModel pileViewModel;
        public SolitaireBoardKlondikeVM boardViewModel;
        /// <summary>
        /// The same suit is used when adding and when removing the king hint, so both events
        /// describe the same hint.
        /// </summary>
        private CardSuit kingHintCardSuit = CardSuit.CLUB;

        protected ThrottleCallback eventTrigger;

        public void OnPointerClick(PointerEventData e) {
            if (eventTrigger == null) {
                eventTrigger = new ThrottleCallback(()=> {
                    if (pileViewModel.GetModel().pileType == CardPileType.Deck_Draw) {
                        // The reset must first pass the board model's CanDoDeckReset(true) check,
                        // and it is only published while touchCardBlockers is zero.
                        if (!boardViewModel.getModel().CanDoDeckReset(true)) {
                            return;
                        }

                        if (boardViewModel.touchCardBlockers == 0) {
                            boardViewModel.getModel().myBus.Publish<BoardChannel.DeckReset>(new BoardChannel.DeckReset(BoardChannel.MoveCardSource.PLAYER_INPUT, false));
                        }

                    } else if (pileViewModel.GetModel().pileType == CardPileType.Pile && pileViewModel.GetCardViewCount() == 0) {

                        CardHint ch = new CardHint(kingHintCardSuit, CardValue.KING);
                        Transform t = gameObject.transform;
                        boardViewModel.getModel().myBus.Publish<SolitaireBoardCardHintChannel.AddCardHint>(new SolitaireBoardCardHintChannel.AddCardHint(ch, t, pileViewModel.GetModel()));

                    } else if (pileViewModel.GetModel().pileType == CardPileType.Foundation && pileViewModel.GetCardViewCount() == 0) {
                        // A foundation view's model is assumed to be a FoundationPileModel so that
                        // its suit can be read.
                        FoundationPileModel fp = (FoundationPileModel)pileViewModel.GetModel();
                        CardHint ch = new CardHint(fp.SuitType, CardValue.ACE);
                        ch.fromFoundation = true;
                        Transform t = gameObject.transform;
                        boardViewModel.getModel().myBus.Publish<SolitaireBoardCardHintChannel.AddCardHint>(new SolitaireBoardCardHintChannel.AddCardHint(ch, t, pileViewModel.GetModel()));
                    }
                }, "DrawTouchInput");
                // The throttle time is set only once, on the first click, together with the
                // callback.
                eventTrigger.throttleTime = 0.2f;
            }

            eventTrigger.Trigger();
        }

        /// <summary>
        /// This is a special situation when we have only one pile card but there are some cards
        /// on the bottom but have a hint when we have the king
        /// </summary>
        public void RemoveCardHint() {
            // Runs only while the pile holds cards; an empty pile keeps its hint.
            if (pileViewModel.GetModel().pileType == CardPileType.Pile && pileViewModel.GetCardViewCount() != 0) {
                CardHint ch = new CardHint(kingHintCardSuit, CardValue.KING);
                boardViewModel.getModel().myBus.Publish<SolitaireBoardCardHintChannel.RemoveCardHint>(new SolitaireBoardCardHintChannel.RemoveCardHint(ch, pileViewModel.GetModel()));
 
            } else if (pileViewModel.GetModel().pileType == CardPileType.Foundation && pileViewModel.GetCardViewCount() != 0) {
                FoundationPileModel fp = (FoundationPileModel)pileViewModel.GetModel();
                CardHint ch = new CardHint(fp.SuitType, CardValue.ACE);
                ch.fromFoundation = true;
                boardViewModel.getModel().myBus.Publish<SolitaireBoardCardHintChannel.RemoveCardHint>(new SolitaireBoardCardHintChannel.RemoveCardHint(ch, pileViewModel.GetModel()));
            }
        }
    }
}
