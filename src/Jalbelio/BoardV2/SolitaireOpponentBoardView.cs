/*
 * Shows an opponent board with only foundation piles visible. All other model piles map to null
 * views, so GetPileView gives null for them. One card view is spawned per suit and reused:
 * GetCardView matches by suit alone, and UpdateCardView swaps in the latest card model behind that
 * suit's view. The first time a suit's foundation holds a card, the view is also placed into the
 * pile view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.TelvoZo;

namespace Jalbelio.BoardV2 {
    public class SolitaireOpponentBoardView : SolitaireBoardView {

        /// <summary>
        /// Looks only in parents, with no root search as in the base class.
        /// </summary>
        protected override void InitAtStart() {
            canvasScaler = GetComponentInParent<CanvasScaler>();
            canvas = GetComponentInParent<Canvas>();
            
            currentTableauContainerHeight = tableauContainer.sizeDelta.y;
            cardPrefab = ResourceLoader.LoadPrefab( "Card", "Card");
        }

        protected override void CreateCardViews() {

            float cardHeight = cardPrefab.GetComponent<RectTransform>().sizeDelta.y;
            // Pile height comes from the first foundation view, so foundation views must be
            // attached before Init.
            float pileHeight = foundationPiles[0].GetComponent<RectTransform>().sizeDelta.y;
            
            defaultPileHeight = pileHeight;
            pileViewHeightCalculator = new PileViewHeightCalculator(cardHeight, pileHeight, currentTableauContainerHeight);

            cardToCardView = new Dictionary<Card, CardView>();

            //Spawn A of each suit because it doesnt matter - card foundation views will update as you go

            foreach (PlayingCard.Suit suit in Enum.GetValues( typeof(PlayingCard.Suit) ) ) {
                Card c = new PlayingCard( board, suit, PlayingCard.Value.Ace );
                SpawnCardPrefab( c, cardPrefab );
            }
        }


        public override void AttachFoundationPileViews( PlayerFoundationView foundationView ) {
            foundationPiles = foundationView.GetPiles();
        }

        protected override void CachePileViews() {
            pileToPileView = new Dictionary<Pile, PileView>();

            Pile pile;
            List<Pile> foundations = board.boardController.boardState.GetFoundations();
            if ( foundations.Count != foundationPiles.Count ) {
                throw new UnityException( "Foundation piles count mismatch between model and prefabs!" );
            }
                
            for ( var i = 0; i < foundations.Count; i++ ) {
                pile = board.boardController.boardState.GetPile( Pile.Type.Foundation, i );
                pileToPileView.Add( pile, foundationPiles[i] );
            }

            List<Pile> tableaus = board.boardController.boardState.GetTableauPiles();
            // Tableau, discard, draw and light deck piles get null views, so no count check is
            // made for them.
            for ( var i = 0; i < tableaus.Count; i++ ) {
                pile = board.boardController.boardState.GetPile( Pile.Type.Tableau, i );
                pileToPileView.Add( pile, null );
            }

            pile = board.boardController.boardState.GetPile( Pile.Type.DeckDiscard, 0 );
            pileToPileView.Add( pile, null );
            
            pile = board.boardController.boardState.GetPile( Pile.Type.DeckDraw, 0 );
            pileToPileView.Add( pile, null );
            
            pile = board.boardController.boardState.GetPile( Pile.Type.LightDeck, 0 );
            if ( pile != null ) {
                pileToPileView.Add( pile, null );
            }
        }

        /// <summary>
        /// Any card of the same suit returns the same view; both cards need a playing-card form.
        /// </summary>
        public override CardView GetCardView(Card card) {
            foreach ( var cardPair in cardToCardView ) {
                if (cardPair.Key.AsPlayingCard.suit == card.AsPlayingCard.suit ) {
                    if ( cardPair.Value == null ) {
                        Logger.Error( "Card view is null for " + card );
                    }

                    return cardPair.Value;
                }
            }
            throw new UnityException("Could not find CardView for " + card.ToString());
        }

        public override DrawDeckInput GetDrawDeckInput() {
            throw new UnityException( "Opponent board does not have DrawDeckInput!" );
        }
        
        /// <summary>
        /// Finds the entry by suit and rekeys it to the new model so later lookups and releases see
        /// the current card. The view is then refreshed.
        /// </summary>
        public void UpdateCardView( Card newCardModel ) {
            Card oldCardModel = null;
            foreach ( var cardPair in cardToCardView ) {
                if ( cardPair.Key.AsPlayingCard.suit == newCardModel.AsPlayingCard.suit ) {
                    oldCardModel = cardPair.Key;
                    break;
                }
            }
            
            //we dont care about the old model - we key off the card model so just replace the value with the new model
            //the suit will match at least - its just the value that changes most likely.
            CardView cardView = cardToCardView[ oldCardModel ];
            cardToCardView.Remove( oldCardModel );
            cardView.AttachCard( newCardModel );
            cardView.UpdateUI();
            
            cardToCardView[ newCardModel ] = cardView;

            Pile pile = board.boardController.boardState.GetPileForCard( newCardModel );
            // At most one card means this is the first card on the pile, so the view is added to
            // the pile view once. For example, the first card has index 0 and goes to slot 0.
            // Later cards keep the view where it is and only update its face.
            bool wasEmpty = pile.cards.Count <= 1;
            if ( wasEmpty ) {
                Vector3[] localCardPositions = pileViewHeightCalculator.GetCardPositions(pile);
                int index = pile.cards.FindIndex( c => (object)c == (object)newCardModel );
                PileView pileView = GetPileView( pile );
                pileView.AddCard( cardView );
                cardView.transform.localPosition = localCardPositions[index]; // Since it does not come from drawpile
                cardView.transform.localRotation = Quaternion.identity;
            }
        }

    }
}
