/*
 * Binds a SolitaireBoardModel to Unity UI objects. Start finds the canvas and scaler, records the
 * tableau container height and loads the card prefab. The Attach methods store the pile views
 * supplied by the player views. The Init coroutine then spawns a pooled card view for each playing
 * card in the board state and maps every model pile to its view, so the Attach calls must come
 * first. Animation code resolves views and target positions through the two lookup dictionaries
 * and places temporary dummy transforms on the animation layer. ReleasePooledObjects returns the
 * views to the pool and drops the maps and the board reference.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

using Jalbelio.Base;
using Jalbelio.BoardV2.Animations;
using Jalbelio.BoardV2.Utils;
using Jalbelio.TelvoZo;
using Jalbelio.Tower.Basement;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Jalbelio.BoardV2 {

    public class SolitaireBoardView : LanmeLia {
        public SolitaireBoardModel board;
        /// <summary>
        /// These public fields are hidden from the inspector and not serialized, so they must be
        /// assigned from code; tableauContainer is read in InitAtStart.
        /// </summary>
        [NonSerialized, HideInInspector] public BlockerAnimator animationBlocker;
        
        [NonSerialized] [HideInInspector] public Transform animationContainer;

        [NonSerialized] [HideInInspector] public RectTransform tableauContainer;
        
        [NonSerialized] [HideInInspector] public CanvasScaler canvasScaler;

        [NonSerialized] [HideInInspector] public Canvas canvas;
        
        protected GameObject cardPrefab;
        
        protected List<PileView> foundationPiles;
        protected List<PileView> tableauPiles;
        protected PileView discardPile;
        protected PileView drawPile;

        protected DrawDeckInput drawDeckInput;
        protected PileView lightDeckPile;
        
        /// <summary>
        /// Keyed by Card instance, but the lookups scan with Matches rather than indexing by key.
        /// </summary>
        protected Dictionary<Card, CardView> cardToCardView;
        protected Dictionary<Pile, PileView> pileToPileView;

        /// <summary>
        /// Set from the first spawned card view; 0 means not set yet.
        /// </summary>
        [NonSerialized] [HideInInspector] public float cardHeight;

        [NonSerialized] [HideInInspector] public PileViewHeightCalculator pileViewHeightCalculator;

        protected float currentTableauContainerHeight;
        
        protected float defaultPileHeight;

        private void Start() {
            InitAtStart();
        }

        /// <summary>
        /// A CanvasScaler and Canvas on the root are preferred, with the nearest parent as the
        /// fallback.
        /// </summary>
        protected virtual void InitAtStart() {
            canvasScaler = ComponentExtension.GetComponentInRoot<CanvasScaler>( this );
            
            if ( canvasScaler == null) {
                canvasScaler = GetComponentInParent<CanvasScaler>();
            }
            
            canvas = this.GetComponentInRoot<Canvas>();
            
            if ( canvas == null ) {
                canvas = GetComponentInParent<Canvas>();
            }
            
            // Captured once and later used as the tableau height for the height calculator built
            // in CreateCardViews.
            currentTableauContainerHeight = tableauContainer.sizeDelta.y;
            cardPrefab = ResourceLoader.LoadPrefab( "Card", "Card");
        }

        /// <summary>
        /// Yields between the two steps so they can spread over frames. Card views are created
        /// first, and CachePileViews needs the Attach calls and the board state.
        /// </summary>
        public IEnumerator Init() {
            CreateCardViews();
            yield return true;
            CachePileViews();
            yield return true;
        }

        public virtual void AttachFoundationPileViews( PlayerFoundationView foundationView ) {
            foundationPiles = foundationView.GetPiles();
        }

        public void AttachTableauPileViews( PlayerTableauView tableauView ) {
            tableauPiles = tableauView.GetPiles();
        }

        public void AttachDiscard( PlayerDiscardView discardView ) {
            discardPile = discardView.GetPile();
        }

        public void AttachDraw( PlayerDrawView drawView ) {
            drawPile = drawView.GetPile();
        }
        
        public void AttachLightDeck( PlayerLightCardPileView lightDeckView ) {
            lightDeckPile = lightDeckView.GetPile();
        }

        /// <summary>
        /// Model pile i of each type maps to view i of the attached list, so the model and view
        /// lists must match in count and order; a mismatch throws.
        /// </summary>
        protected virtual void CachePileViews() {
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
            if ( tableauPiles.Count != tableaus.Count ) {
                throw new UnityException( "Tableau piles count mismatch between model and prefabs!" );
            }
            for ( var i = 0; i < tableauPiles.Count; i++ ) {
                pile = board.boardController.boardState.GetPile( Pile.Type.Tableau, i );
                pileToPileView.Add( pile, tableauPiles[i] );
            }

            // Discard and draw are single piles at index 0. The light deck is mapped only when
            // both the model pile and its view exist.
            pile = board.boardController.boardState.GetPile( Pile.Type.DeckDiscard, 0 );
            pileToPileView.Add( pile, discardPile );
            
            pile = board.boardController.boardState.GetPile( Pile.Type.DeckDraw, 0 );
            pileToPileView.Add( pile, drawPile );
            
            pile = board.boardController.boardState.GetPile( Pile.Type.LightDeck, 0 );
            if ( pile != null && lightDeckPile != null) {
                pileToPileView.Add( pile, lightDeckPile );
            }
        }

        protected virtual void CreateCardViews() {
            // This local shadows the cardHeight field and only feeds the calculator. The pile
            // height comes from the draw pile view, so AttachDraw must have run.
            float cardHeight = cardPrefab.GetComponent<RectTransform>().sizeDelta.y;
            float pileHeight = drawPile.GetComponent<RectTransform>().sizeDelta.y;

            defaultPileHeight = pileHeight;
            pileViewHeightCalculator = new PileViewHeightCalculator(cardHeight, pileHeight, currentTableauContainerHeight);

            BoardController BoardController = board.boardController;
            cardToCardView = new Dictionary<Card, CardView>();
            List<Card> cards = BoardController.boardState.GetAllCards();
            foreach (Card c in cards) {
                SpawnCardPrefab(c, cardPrefab);
            }
        }

        /// <summary>
        /// Cards without a playing-card form get no view, so GetCardView throws for them.
        /// </summary>
        protected virtual void SpawnCardPrefab(Card c, GameObject prefab) {
            if ( c.AsPlayingCard != null) {
                GameObject go = PoolManager.SpawnObject( cardPrefab );
                CardView cardView = go.GetComponent<CardView>();
                cardView.AttachCard(c);
                cardToCardView.Add(c, cardView);

                // Fills the field only once, from the first view spawned.
                if ( cardHeight == 0 ) {
                    RectTransform rt = cardView.GetComponent<RectTransform>();
                    cardHeight = rt.sizeDelta.y;
                }
            }
        }

        public void DistributeCardsToPiles() {
            board.boardAnimator.ArrangeAllPiles();
        }
        
        /// <summary>
        /// Scans every entry with Matches, so an equal card that is a different instance still
        /// finds its view. A null view is logged and returned rather than thrown.
        /// </summary>
        public virtual CardView GetCardView(Card card) {
            foreach ( var cardPair in cardToCardView ) {
                if (cardPair.Key.Matches(card)) {
                    if ( cardPair.Value == null ) {
                        Logger.Error( "Card view is null for " + card );
                    }

                    return cardPair.Value;
                }
            }
            throw new UnityException("Could not find CardView for " + card.ToString());
        }

        /// <summary>
        /// Adds every matching view, so one card can yield several. Null or empty input gives an
        /// empty list, and a card with no match throws.
        /// </summary>
        public List<CardView> GetCardViews( List<Card> cards ) {
            List<CardView> results = new List<CardView>();

            if ( cards != null && cards.Count > 0 ) {
                foreach (Card card in cards) {
                    bool foundCardView = false;
                    foreach (var cardPair in cardToCardView) {
                        if ( cardPair.Key.Matches(card) ) {
                            results.Add(cardPair.Value);
                            foundCardView = true;
                        }
                    }

                    if ( !foundCardView ) {
                        throw new UnityException("Could not find CardView for " + card.ToString());
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Gives null for unknown piles or before CachePileViews; mapped entries may also hold null
        /// views.
        /// </summary>
        public PileView GetPileView(Pile pile) {
            return pileToPileView == null || !pileToPileView.ContainsKey( pile ) ? null : pileToPileView[pile];
        }

        /// <summary>
        /// The scene search runs only until an input is found, then the result is cached.
        /// </summary>
        public virtual DrawDeckInput GetDrawDeckInput() {
            if ( drawDeckInput == null ) {
                drawDeckInput = Object.FindObjectOfType(typeof(DrawDeckInput)) as DrawDeckInput;
            }

            return drawDeckInput;
        }

        /// <summary>
        /// Candidates are the foundations, tableaus and discard pile, but not the draw pile.
        /// Overlap is tested on world rects scaled by the canvas.
        /// </summary>
        public bool ValidateDragAndDrop( RectTransform t, out List< PileView > validPiles ) {
            List< PileView > allPiles = new List<PileView>();
            allPiles.AddRange( foundationPiles );
            allPiles.AddRange( tableauPiles );
            allPiles.Add( discardPile );

            validPiles = new List<PileView>();
            
            Rect draggedCard = t.GetWorldRect( canvas.transform.localScale );

            bool foundFoundation = false;
            
            foreach( var pile in allPiles ) {
                RectTransform boardPile = pile.GetComponent<RectTransform>();
                Rect boardRect = boardPile.GetWorldRect( canvas.transform.localScale );

                if ( draggedCard.Overlaps( boardRect ) ) {
                    validPiles.Add( pile );

                    if ( pile.myPile.type == Pile.Type.Foundation ) {
                        foundFoundation = true;
                    }
                }
            }

            // No overlap yields false with validPiles set to null, not empty.
            if ( validPiles.Count == 0 ) {
                validPiles = null;
                
                return false;
            }

            // Touching one foundation makes every foundation a candidate. For example, overlapping
            // tableau 2 and foundation 0 gives tableau 2, foundation 0, then the other
            // foundations.
            if ( foundFoundation ) {
                foreach ( PileView pile in foundationPiles ) {
                    if ( !validPiles.Contains( pile ) ) {
                        validPiles.Add( pile );
                    }
                }
            }
            
            return true;
        }

        /// <summary>
        /// After this, GetCardView and the pile lookups no longer work until Init runs again. Pile
        /// views are also reset to the default pile height.
        /// </summary>
        public void ReleasePooledObjects() {
            foreach ( var card in cardToCardView ) {
                card.Value.ReleaseObject();
            }
            
            cardToCardView.Clear();
            cardToCardView = null;

            foreach ( var pile in pileToPileView ) {
                if ( pile.Value != null ) {
                    pile.Value.ReleaseObject();
                    pile.Value.SetHeight( defaultPileHeight );
                }
            }

            pileToPileView.Clear();
            pileToPileView = null;

            pileViewHeightCalculator.ClearCache();
            board = null;
        }

        /// <summary>
        /// Requires the model to hold the moved cards in the destination already. For example, if
        /// the first moved card sits at index 3, slot 3 is converted to world space through the
        /// pile container.
        /// </summary>
        public Vector3 GetDestination( MovePayload movePayload, Vector3[] localCardPositions ) {
            PileView destinationPileView = GetPileView( movePayload.destination );
            int count = movePayload.destination.GetCardIndex( movePayload.cards[0] );
            Vector3 localP = localCardPositions[count];
            Vector3 p = destinationPileView.GetContainer().TransformPoint( localP );

            return p;
        }
        
        /// <summary>
        /// Gives the offset from the previous slot, or the absolute local slot for index 0. For
        /// example, slots (0,0) and (0,-30) at index 1 give (0,-30).
        /// </summary>
        public Vector3 GetDestinationRelativeToPreviousCard( MovePayload movePayload, Vector3[] localCardPositions ) {
            Vector3 errorP = localCardPositions[movePayload.destinationCardIndex];
           
            if(movePayload.destinationCardIndex > 0 )
                errorP = localCardPositions[movePayload.destinationCardIndex] - localCardPositions[movePayload.destinationCardIndex-1];

            return errorP;
        }

        #region Dummy Containers
        
        /// <summary>
        /// A tableau landing above an existing card follows the card underneath it, except during a
        /// draw deck reset. Every other case uses the pile container, without following.
        /// </summary>
        public Transform GetDummyContainerOnAnimationLayer( string animationID, MovePayload movePayload ) {
            Transform result;
            if ( movePayload.destinationCardIndex != 0 && 
                 movePayload.destination.type == Pile.Type.Tableau && movePayload.moveCardType != MovePayload.Type.DrawDeckReset ) {
                Transform target = GetCardView(movePayload.destination.cards[movePayload.destinationCardIndex - 1]).transform;
                result = GetDummyContainerOnAnimationLayer( animationID, target, true );
            }
            else {
                Transform target = GetPileView(movePayload.destination).GetContainer();
                result = GetDummyContainerOnAnimationLayer( animationID, target, false );
            }

            return result;
        } 
        /// <summary>
        /// Creates a 100x100 rect under animationContainer at the target's world position. With
        /// follow on, a FollowTransform keeps it on the target.
        /// </summary>
        public Transform GetDummyContainerOnAnimationLayer( string id, Transform targetTransform, bool follow ) {
            GameObject dummy = new GameObject();
            dummy.name = id;
         
            RectTransform rt = dummy.AddComponent<RectTransform>();

            rt.sizeDelta = new Vector2( 100f, 100f );
        
            dummy.transform.SetParent( animationContainer );   
            dummy.transform.localScale = Vector3.one;
            dummy.transform.position = targetTransform.transform.position;

            if ( follow ) {
                FollowTransform ft = dummy.AddComponent<FollowTransform>();
                ft.target = targetTransform;
            }

            return dummy.transform;
        }
        
        /// <summary>
        /// Following stops at once, but destruction waits until the animation queue reports the
        /// transform empty. The callback rechecks for null because the object may already be gone
        /// by then.
        /// </summary>
        public void RemoveDummyContainer( Transform dummy ) {
            if ( dummy == null ) {
                return;
            }
            
            FollowTransform ft = dummy.GetComponent<FollowTransform>();
            if ( ft != null ) {
                ft.enabled = false;
            }

            AnimationQueueManager.Instance.WaitUntilTransformIsEmpty( dummy, () => {
                if ( dummy != null ) {
                    Object.Destroy( dummy.gameObject );
                }
            } );
        }

        public void RemoveDummyContainers( List<Transform> dummys ) {
            if ( dummys == null ) {
                return;
            }

            for ( var i = 0; i < dummys.Count; i++ ) {
                RemoveDummyContainer( dummys[i] );
            }
        }

        #endregion

        /// <summary>
        /// Uses the pile container position, or for a non-empty tableau the slot of its current top
        /// card. For example, 4 cards use slot 3.
        /// </summary>
        public Vector3 GetHintDestination( MovePayload movePayload, Vector3[] localCardPositions ) {
            PileView destinationPileView = GetPileView( movePayload.destination );
            Vector3 p = destinationPileView.GetContainer().position;
            
            if ( movePayload.destination.type == Pile.Type.Tableau && movePayload.destination.Count > 0 ) {
                Vector3 localP = localCardPositions[movePayload.destination.Count - 1];
                p = destinationPileView.GetContainer().TransformPoint( localP );
            }

            return p;
        }

    }

}
