/*
 * Models one player's solitaire board: a seeded, shuffled deck, a draw pile, a discard pile, one
 * foundation per suit, seven tableau piles and a pool of moving piles that hold cards while they
 * are in flight. The constructor shuffles the deck and parks every card in moving pile 0.
 * StartDeal then passes the cards to the dealer and turns up the top tableau cards. Moves arrive
 * as events on myBus. Instant moves rewrite the card-to-pile map and the piles at once. Animated
 * moves reserve a moving pile, publish the model move when the animation starts, and finish view
 * updates, flips and notifications when a DOTween sequence completes. Global stop events kill the
 * running sequences and unsubscribe the board.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using System.Linq;
using RenriTo;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.PrivateChannel;

namespace AlraVex
{
    /// <summary>
    /// Serializable board model with one event bus per instance. Every pile it creates is
    /// registered in allPiles, and every card it holds is a key in cardModelToPileModel.
    /// </summary>
    [Serializable]
    public class SolitaireBoardModel : BelriLin
    {
        /// <summary>
        /// Board-local bus that carries the move, animation and highlight events published and
        /// handled here. The constructor creates it through EventBus.BusFactory.
        /// </summary>
        public IEventBus myBus;
        /// <summary>
        /// Not assigned in this class; it must be set before a PlayerSentAllCards event arrives,
        /// because AtPlayerSentAllCards publishes on it.
        /// </summary>
        public IEventBus endGameManagerBus;
        public PropertyUpdate<CardPileModel> pileChanged = new PropertyUpdate<CardPileModel>();
        public Player player {get; private set;}
        public Deck<Card> deckModel {get; private set;}
        public int shuffleId {get; private set;}   
        public CardPileModel pileDraw {get; private set;}
        public DeckDiscardPileModel pileDiscard {get; private set;}
        /// <summary>
        /// One foundation per CardSuit enum value, filled in the constructor in enum order.
        /// </summary>
        public Dictionary<CardSuit, FoundationPileModel> pileFoundations {get; private set;}
        public List<CardPileModel> pilesTableau {get; private set;}
        /// <summary>
        /// Pool of empty holders used to represent cards in transit. Index 0 holds the whole deck
        /// until the deal, and a pile counts as free only when it has no cards and, by default, is
        /// not reserved.
        /// </summary>
        public List<MovingPileModel> pileMovingFamily {get; private set;}
        /// <summary>
        /// Reverse lookup from each card to the pile that currently owns it. It starts with all
        /// deck cards mapped to moving pile 0, and AtMoveCardsFromPileToPile rewrites it on every
        /// move.
        /// </summary>
        public Dictionary<Card, CardPileModel> cardModelToPileModel { get; private set; }
        public IDeckDealer dealer;
        public IMoveHistoryDealer moveHistoryDealer;

        public bool canDrag { get; set; }
        public bool moveWithAnimations { get; set; }
        public bool shouldHandleNewGameButton { get; set; }
        /// <summary>
        /// Moving pile reserved under the name "flatDeckReset" at construction. Because it is
        /// reserved, GetFirstFreeMovingPile skips it for ordinary animated moves.
        /// </summary>
        public MovingPileModel deckResetMovingPile { get; private set; }
        public ICardRules cardRules { get; private set; }
        
        public Shuffler<Card> shuffler;
        /// <summary>
        /// Overwritten by the constructor argument movingPileCount, so this initializer only
        /// matters if the constructor is bypassed.
        /// </summary>
        public byte pileMovingFamilyCount = 8;
        protected List<Sequence> moveAnimationsQueue = new List<Sequence>(10);  //Active animation we perform, a list because we might send simultaneous animations
        protected List<BoardChannel.MoveCardsFromPileToPileWithAnimation> moveAnimationsQueueEvents = new List<BoardChannel.MoveCardsFromPileToPileWithAnimation>(10);  //keep the original event!
        /// <summary>
        /// Gates the foundation-order check, view updates, interactable updates and face-change
        /// handling, so that the setup moves made before and during dealing stay quiet.
        /// </summary>
        public bool dealWasDone = false;
        private int countTableaus = 7;
        public BoardState boardState;
        /// <summary>
        /// Membership list for isMyPile, in this order: draw, discard, moving piles, foundations,
        /// tableaus.
        /// </summary>
        public List<CardPileModel> allPiles = new List<CardPileModel>();

        /// <summary>
        /// Animation lengths in seconds, looked up by GetAnimationDurationCard and by the non-local
        /// branch of FillFoundationsCoroutine.
        /// </summary>
        protected Dictionary<string, float> cardAnimationDuration = new Dictionary<string, float>() {
            { "player_deck_reset", 0.4f },
            { "player_magic", 0.7f },
            { "player_draw", 0.3f },
            { "player_foundation", 0.6f },
            { "player_default", 0.3f }
        };

        public int powerupBlockers;
        /// <summary>
        /// Number of cards turned face up at the top of each tableau pile in StartDeal.
        /// </summary>
        public byte faceUpPileCardsAtDeal = 1;
        public bool autoWinRunning;
        public CardSuit[] leftToRightFoundationSuitOrder;
        /// <summary>
        /// Working list for the move currently handled by AtMoveCardsFromPileToPile; each call
        /// replaces it.
        /// </summary>
        private List<Card> atMoveCards;
        
        /// <summary>
        /// Builds the whole board in a fixed order: deck, main piles, moving piles, foundations,
        /// tableaus, listeners, shuffle, parking and mapping the cards, board state, and finally
        /// the deck-reset reservation. Null cardRules falls back to CardRulesKlondike, and a null
        /// shuffler is created from shuffleId, so the same shuffleId produces the same shuffle from
        /// that Shuffler.
        /// </summary>
        public SolitaireBoardModel(int shuffleId = 1, Player player = null, Shuffler<Card> shuffler = null, ICardRules cardRules = null , int movingPileCount = 8)
        {
            myBus = EventBus.BusFactory();
            this.player = player;
            this.cardRules = cardRules;
            // Rules are needed for every interactable update later on, so a null value is replaced
            // rather than left in place.
            if (this.cardRules == null)
            {
                this.cardRules = new CardRulesKlondike();
            }
            if (this.player != null) 
            {
                myBus.SetNameForDebug("Board " + this.player.GetFirstName());
            }
            this.shuffleId = shuffleId;
            // Capacity 52 matches a standard deck; the dictionary still grows if the deck holds
            // more.
            this.cardModelToPileModel = new Dictionary<Card, CardPileModel>(52);

            //Deck model
            deckModel = new Deck<Card>();            
            deckModel.Init();
            
            //Board Main Piles
            pileDraw = new CardPileModel(CardPileType.Deck_Draw);
            pileDiscard = new DeckDiscardPileModel();
            pileFoundations = new Dictionary<CardSuit, FoundationPileModel>(4);
            pilesTableau = new List<CardPileModel>(countTableaus);
            //moving piles - placeholders for representing movements
            this.pileMovingFamilyCount = (byte)movingPileCount;
            // The byte cast means a count above 255 wraps around; for example, 260 becomes 4.
            pileMovingFamily = new List<MovingPileModel>(pileMovingFamilyCount);
            for (byte i = 0; i < pileMovingFamilyCount; i++)
            {
                pileMovingFamily.Add(new MovingPileModel());
            }

            // Registration order here decides the order of allPiles. Only membership is checked
            // through it.
            allPiles.Add(pileDraw);
            allPiles.Add(pileDiscard);
            allPiles.AddRange(pileMovingFamily.ToArray());

            // Enum.GetValues returns the suits in the enum's declared order, so the foundations
            // are added to allPiles in that order.
            foreach (CardSuit suit in Enum.GetValues(typeof(CardSuit)))
            {
                FoundationPileModel fpile = new FoundationPileModel(suit);
                pileFoundations.Add(suit, fpile);
                allPiles.Add(fpile);
            }

            for (int i = 0; i < countTableaus; i++)
            {
                CardPileModel tpile = new CardPileModel(CardPileType.Pile);
                pilesTableau.Add(tpile);
                // Tableau, draw and discard piles forward their highlight changes as
                // AfterPileHighlightChanged. Foundations and moving piles get no highlight
                // listener.
                tpile.pileBus.AddListener<PropertyUpdate<PileHighlight>>(this, AtPileHighlightChanged);
                allPiles.Add(tpile);
            }
            
            pileDraw.pileBus.AddListener<PropertyUpdate<PileHighlight>>(this, AtPileHighlightChanged);
            pileDiscard.pileBus.AddListener<PropertyUpdate<PileHighlight>>(this, AtPileHighlightChanged);

            //Shuffler and dealing the cards
            //We need a seed number to generate the next shuffle            
            if (shuffler == null)
            {
                // The shuffleId seed goes only into the Shuffler; the shuffleId property keeps the
                // same number.
                shuffler = new Shuffler<Card>(shuffleId);
            }
            this.shuffler = shuffler;
            // The shuffle reorders the deck's own list in place before that list is copied into
            // moving pile 0.
            this.shuffler.ShuffleList(deckModel.GetItems());          
            //for starters we deal all to pmpile 0
            pileMovingFamily[0].AddCards(deckModel.GetItems());
            //Register reference dictionary
            for (int i = 0; i < pileMovingFamily[0].cards.Count; i++)
            {
                // Every card starts mapped to moving pile 0, so isMyCard works straight after
                // construction. Each card also gets face and highlight listeners for the whole
                // life of the board.
                cardModelToPileModel[pileMovingFamily[0].cards[i]] = pileMovingFamily[0];
                pileMovingFamily[0].cards[i].myBus.AddListener<PropertyUpdateForView<CardFace>>(this, AtCardFaceChanged);
                pileMovingFamily[0].cards[i].myBus.AddListener<PropertyUpdate<CardHighlight>>(this, AtCardHighlightChanged);
            }

            // BoardState receives this board's bus so it can listen to the same events.
            boardState = new BoardState(myBus);
            AddListeners();
            
            //Our defauls special piles - separation between preview and actual pile - might be a problem
            this.deckResetMovingPile = GetFirstFreeMovingPile();
            this.deckResetMovingPile.SetReserved("flatDeckReset");
        }
        
        /// <summary>
        /// Board events come from the private bus. Pause, resume, stop and before-stop come from
        /// the global EventBus.Instance, so RemoveListeners must clear both buses.
        /// </summary>
        void AddListeners()
        {            
            myBus.AddListener<BoardChannel.MoveCardsFromPileToPile>(this, AtMoveCardsFromPileToPile);
            myBus.AddListener<BoardChannel.MoveCardsFromPileToPileAtIndex>(this, AtMoveCardsFromPileToPile);
            myBus.AddListener<BoardChannel.MoveCardsFromPileToPileWithAnimation>(this, AtMoveCardsFromPileToPileWithAnimation);
            myBus.AddListener<BoardChannel.PlayerSentAllCards>(this, AtPlayerSentAllCards);
            myBus.AddListener<BoardChannel.AutoWin>(this, AtAutoWin);
            EventBus.Instance.AddListener<GameChannel.PauseGame>(this, AtPauseGame);
            EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, AtResumeGame);
            EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtStopGame);
            EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
        }

        /// <summary>
        /// Called from AtStopGame. It detaches this board from its own bus and from the global bus.
        /// </summary>
        void RemoveListeners()
        {            
            myBus.RemoveAllListeners(this); 
            EventBus.Instance.RemoveAllListeners(this);
        }

        /// <summary>
        /// Must run after construction and before play. A dealer assigned beforehand replaces the
        /// default DeckDealer. After dealing it turns up the top tableau cards, refreshes which
        /// cards are interactable in every tableau, discard and draw pile, and only then sets
        /// dealWasDone.
        /// </summary>
        public void StartDeal()
        {
            //When Board starts, lets call the dealer for a cards dealing
            if (this.dealer == null)
            {
                this.dealer = new DeckDealer();
            }
            // The dealer takes its cards from moving pile 0 and publishes on myBus, so the moves
            // go through AtMoveCardsFromPileToPile while dealWasDone is still false.
            this.dealer.DealCards(pileDraw, pilesTableau, pileMovingFamily[0], myBus);
            // Worked example for the loop below: a pile of 6 cards with faceUpPileCardsAtDeal 1
            // runs i from 5 down to max(0, 5) = 5, turning only the top card. An empty pile starts
            // at -1 with a bound of 0, so nothing runs.
            foreach (CardPileModel pile in pilesTableau)
            {
                //turn up face up cards that need it
                for (int i = pile.cards.Count - 1; i >= Math.Max(0, pile.cards.Count - faceUpPileCardsAtDeal); i--)
                {
                    pile.cards[i].TurnFaceUp();                
                }
                // The source PLAYER_INPUT is passed so the rules evaluate the dealt layout as a
                // normal player-facing state.
                cardRules.UpdateCardsInteractableProperty(pile, BoardChannel.MoveCardSource.PLAYER_INPUT);
            }
            cardRules.UpdateCardsInteractableProperty(pileDiscard, BoardChannel.MoveCardSource.PLAYER_INPUT);
            cardRules.UpdateCardsInteractableProperty(pileDraw, BoardChannel.MoveCardSource.PLAYER_INPUT);

            // Set last, so the face changes made above are ignored by AtCardFaceChanged and do not
            // trigger per-card updates during the deal.
            this.dealWasDone = true;
        }

        public override string ToString()
        {
            return "Board for " + (this.player == null ? "null" : this.player.ToString());
        }

     //----------------------------------
     // Moving 
     //----------------------------------
        //Moves cards instantly form one place to the other, no logic no rules. for moving dependig on the rules see Solitaire Controllers
        protected void AtMoveCardsFromPileToPile(BoardChannel.MoveCardsFromPileToPile e)
        {
            // Performs one move on the model with no game rules: it validates the piles and cards,
            // rewrites the map, moves the cards, and publishes view, arrival and failure events
            // depending on the fromAnimation, isRollback and isShortSwipe flags. Both piles must
            // belong to this board, or it throws.
            if (!isMyPile(e.fromPile)) throw new UnityException("AtMoveCardsFromPileToPile but not (from) my pile " + e.fromPile);
            if (!isMyPile(e.toPile)) throw new UnityException("AtMoveCardsFromPileToPile but not (to) my pile " + e.toPile);            
            
            // Moves into or out of a moving pile are the in-flight steps. They skip the arrival
            // event and the flip of the source pile's last card.
            bool didMoveToMPile = e.toPile.pileType == CardPileType.Moving;
            bool didMoveFromMPile = e.fromPile.pileType == CardPileType.Moving;

            // An empty move is an error rather than a no-op, because the checks below read
            // sentCards[0].
            if (e.sentCards.Count == 0)
            {                
                throw new Exception("AtMoveCardsFromPileToPile  e.sentCards.Count == 0" + e.moveCardSource);
            }
            // After the deal, sending a card whose value is below the top of its suit's foundation
            // throws. For example, with the hearts foundation showing five, moving the three of
            // hearts fails. The comparison uses CardValue order, and an equal value passes.
            if (dealWasDone && pileFoundations[e.sentCards[0].Suit].cards.Count > 0 && e.sentCards[0].Value < pileFoundations[e.sentCards[0].Suit].GetLastCard().Value)
            {
                throw new UnityException("Moved a card that supposed to be in foundation!!" + e.sentCards[0].ToString() + " by " + e.moveCardSource.ToString() + " from " + e.fromPile.ToString() + " to " + e.toPile.ToString());
            }
            // A card whose view is already animating is ignored, unless the move comes from an
            // animation or is a MAGIC or FREE_MAGIC move.
            if (e.fromAnimation == false && e.sentCards[0].hasViewInTransit && ((e.moveCardSource != BoardChannel.MoveCardSource.MAGIC && e.moveCardSource != BoardChannel.MoveCardSource.FREE_MAGIC)))
            {
                this.Log("SBM", "ignoring move because " + e.sentCards[0].ToString() + " hasViewInTransit");
                return; //this card is already in animation, belay your orders?
            }

            // The list is copied so that replacing or changing atMoveCards never alters the
            // event's own sentCards.
            this.atMoveCards = new List<Card>(e.sentCards);

            var didGetVisible = false;
            // For a non-magic move out of a tableau pile, the moved set is widened below to the
            // list GetVisibleCardsAfter returns for the first sent card, so the cards it stacks
            // above travel along.
            var didActionFromPileMovedThemAsWell = e.fromPile.pileType == CardPileType.Pile && e.moveCardSource != BoardChannel.MoveCardSource.MAGIC && e.moveCardSource != BoardChannel.MoveCardSource.FREE_MAGIC;
            if (e.fromAnimation == false && didActionFromPileMovedThemAsWell)
            {
                //Undo animation is not suppose to append the cards like this - it doesn't care for rules - just moves
                atMoveCards = e.fromPile.GetVisibleCardsAfter(atMoveCards[0]);                
                didGetVisible = true;
                if (atMoveCards.Count == 0)
                {
                    throw new Exception("MoveCardsFromPileToPile GetVisibleCardsAfter().Count == 0" + e.moveCardSource + " e.sentCards.Count " + e.sentCards.Count + " " + e.sentCards[0]);
                }
            }
            // Null entries throw before any pile is changed. Each card is remapped to the
            // destination before the piles change and before the BeforeBoardAction event goes out.
            for (int i = 0; i < atMoveCards.Count; i++)
            {
                if (atMoveCards[i] == null)
                {
                    throw new UnityException("AtMoveCardsFromPileToPile try to move a NULL card wtf" + didGetVisible);
                }
                this.cardModelToPileModel[atMoveCards[i]] = e.toPile;
            }                        
            
            // The before-action event carries the event's original sentCards, not the widened
            // atMoveCards list.
            myBus.Publish(new BoardChannel.MoveCardsFromPileToPileBeforeBoardAction(e.sentCards, e.fromPile, e.toPile, e.moveCardSource, e.isRollback, e.fromAnimation, e.isShortSwipe));
            // Cards are removed first, then inserted at toPileIndex for the AtIndex event type, or
            // appended otherwise.
            e.fromPile.RemoveCards(atMoveCards);
            if (e is BoardChannel.MoveCardsFromPileToPileAtIndex)
            {
                var atIndex = e as BoardChannel.MoveCardsFromPileToPileAtIndex;
                e.toPile.InsertCards(atIndex.toPileIndex, atMoveCards);                
            }
            else
            {
                e.toPile.AddCards(atMoveCards);                
            }

            // A moving pile remembers its source, which view code can read while the cards are in
            // flight.
            if (didMoveToMPile == true)
            {
                (e.toPile as MovingPileModel).FromPileModel = e.fromPile;
            }
            //Update views - only for normal moves
            if (e.fromAnimation == false && dealWasDone)
            {
                // Animated moves skip this update; ActuallyMoveTheCardsAndViews routes their views
                // through the moving pile itself.
                myBus.Publish(new BoardChannel.UpdateMoveCardViewsFromPileToPile(atMoveCards, e.fromPile, e.toPile, e.moveCardSource));
            }            
            //If was not an from animation - tell everyone cards were moved (usefull when we move for animation and they arrived)
            var afterCardsReachedDestination = new BoardChannel.AfterCardsReachedDestination(atMoveCards, e.fromPile, e.toPile, this, e.moveCardSource);
            if (e.fromAnimation == false && e.isRollback == false && !didMoveToMPile)
            {
                myBus.Publish(afterCardsReachedDestination);
            }                        

            // Only a direct move between two real piles exposes a new top card here. Animated
            // moves flip the card in their completion callback instead.
            if (e.fromAnimation == false && e.isRollback == false && !didMoveFromMPile && !didMoveToMPile)
            {
                e.fromPile.TurnFaceUpLastCard();
            }            

            // Both the original source pile and the destination are refreshed, using the move's
            // source kind.
            if (e.fromAnimation == false && dealWasDone)
            {
                cardRules.UpdateCardsInteractableProperty(e.GetOriginalFrom(), e.moveCardSource);
                cardRules.UpdateCardsInteractableProperty(e.toPile, e.moveCardSource);                
            }

            //Rollback and some edge cases
            if (e.isRollback && didMoveToMPile == false && e.isShortSwipe == false)
            {
                // A rollback that lands in a real pile, and is not a short swipe, reports failure
                // for the moved cards. A second failure event names the pile the user aimed at,
                // when one is known.
                myBus.Publish(new BoardChannel.MoveCardFailed(new List<Card>(atMoveCards)));
                if (e.userTargetPile != null)
                {
                    myBus.Publish(new BoardChannel.MoveCardFromPileToPileFailed(e.fromPile, e.userTargetPile));
                }   
            }
        }

        /// <summary>
        /// Checks an animated move and then starts it. Every rejection invokes the callback with
        /// false and returns without touching any pile: a move to the same pile, a move the rules
        /// refuse when obeyTheRules is set, a card already in transit for a non-magic move, no free
        /// moving pile, or a reserved pile that is not empty.
        /// </summary>
        public void AtMoveCardsFromPileToPileWithAnimation(BoardChannel.MoveCardsFromPileToPileWithAnimation e) 
        {
            //sanity checks:
            if (e.fromPile == e.toPile)
            {
                // Moving a pile onto itself would only remove and re-add the same cards, so it is
                // rejected first.
                this.Log("SBM", "Ignore move card with animation becausee.fromPile == e.toPile", e.sentCards[0].ToString(), "to", e.toPile.ToString());
                e.callback?.Invoke(false);
                return;
            }
            //Check move rules for movements for cards that don't already seem to be transisiting
            if (e.obeyTheRules && !cardRules.CanAddCards(e.sentCards, e.toPile, e.fromPile))
            {                
                // CanAddCards sees the original sentCards, before any widening by
                // alsoMoveCardsBelow.
                this.Log("SBM-MPA Abandon - cannot add cards to destination (1)", e.sentCards[0].ToString(), "to", e.toPile.ToString());
                e.callback?.Invoke(false);
                return;
            }
            if (e.alsoMoveCardsBelow && e.fromPile.pileType == CardPileType.Pile && e.moveCardSource != BoardChannel.MoveCardSource.MAGIC && e.moveCardSource != BoardChannel.MoveCardSource.FREE_MAGIC)
            {
                // This widening replaces sentCards on the event itself, so the later steps and the
                // completion callback all see the full stack.
                e.sentCards = e.fromPile.GetVisibleCardsAfter(e.sentCards[0]);
            }

            // All cards are checked before anything is reserved, so a rejection leaves no moving
            // pile held.
            foreach (var card in e.sentCards)
            {
                if (card == null)
                {
                    throw new Exception("ExecuteCardAnimation but card is null");
                }

                if (card.hasViewInTransit && e.moveCardSource != BoardChannel.MoveCardSource.MAGIC && e.moveCardSource != BoardChannel.MoveCardSource.FREE_MAGIC)
                {
                    this.Log("SBM-MPA", "Abandon - one of the cards is already in move", card.ToString());
                    e.callback?.Invoke(false);
                    return;
                }
            }

            // With no reserved pile supplied, the first free, unreserved moving pile is reserved
            // under a name built from the first card, and released when the sequence completes.
            if (e.useReservedMovingPile == null)
            {
                MovingPileModel mpile = GetFirstFreeMovingPile();
                if (mpile == null)
                {
                    this.Log("SBM", "Ignore move card with animation becausee no available moving pile");
                    e.callback?.Invoke(false);
                    return;
                }
                mpile.SetReserved("move_" + e.sentCards[0].ToString());

                // The returned sequence is kept in moveAnimationsQueue so IsBoardBusyWithAnimation
                // and StopCardAnimationQueue can see it.
                moveAnimationsQueue.Add(ActuallyMoveTheCardsAndViews(e, mpile));
            }
            else
            {
                // A caller-supplied pile must be empty. It stays reserved after the animation,
                // because isReservedMPile is passed as true.
                if (e.useReservedMovingPile.cards.Count > 0)
                {
                    this.Log("SBM", "Ignore move card with animation becausee useReservedMovingPile has cards in it !!" + e.useReservedMovingPile.ToString());
                    e.callback?.Invoke(false);
                    return;
                }
                moveAnimationsQueue.Add(ActuallyMoveTheCardsAndViews(e, e.useReservedMovingPile, true));
            }
        }
        
        /// <summary>
        /// Runs one animated move in a fixed order. It picks the duration, registers the event,
        /// announces the start, marks the cards in transit, publishes the model move, and sends the
        /// views to the moving pile and toward the destination. A timer-only sequence then finishes
        /// the move in OnComplete. Nothing here checks the game rules.
        /// </summary>
        protected Sequence ActuallyMoveTheCardsAndViews(BoardChannel.MoveCardsFromPileToPileWithAnimation e, MovingPileModel mpile, bool isReservedMPile = false)
        {
            // An empty list only logs here, but sentCards[0] is read below.
            if (e.sentCards.Count == 0)
            {
                Debug.LogError("e.sentCards received emtpy (report from ActuallyMoveTheCardsAndViews)");
            }            

            // Foundation moves slow down while others are in flight. For example, a 0.6 s
            // foundation move becomes 0.96 s when any card is already moving to a foundation and
            // the draw or discard pile is not empty. The current event is not yet in
            // moveAnimationsQueueEvents, so only earlier moves count.
            float animTime = GetAnimationDurationCard(e);
            if (IsAnyCardMovingNowToFoundation())
            {
                if (pileDraw.cards.Count > 0 || pileDiscard.cards.Count > 0)
                {
                    animTime *= 1.6f;
                }
            }
            moveAnimationsQueueEvents.Add(e); //We need to keep this until animation finished playing (especialy for input control - disallow swiping cards that are allready moving)
            // The start event carries the final duration, so listeners can time their own effects
            // to match.
            var sendAnimationStarted = new BoardChannel.MoveCardsFromPileToPileStart(e.sentCards, e.fromPile, e.toPile, e.moveCardSource, e.isRollback, animTime);
            myBus.Publish(sendAnimationStarted);
            // Marked in transit before the model move is published, so overlapping user moves on
            // the same cards are rejected by the checks above.
            foreach (var card in e.sentCards)
            {
                card.hasViewInTransit = true; //prevent user traffic
            }

            // Taking from the draw pile refreshes the interactable flags of the original source
            // pile straight away, before the model move.
            if (e.fromPile.pileType == CardPileType.Deck_Draw)
            {
                cardRules.UpdateCardsInteractableProperty(e.GetOriginalFrom(), BoardChannel.MoveCardSource.PLAYER_INPUT);
            }
            if (e.toPile.pileType == CardPileType.Foundation)
            {
                myBus.Publish(new BoardChannel.SendToFoundationAnimationStarted());
            }

            // The model move goes straight from fromPile to toPile; the moving pile never holds
            // these cards in the model. It only carries their views.
            myBus.Publish(new BoardChannel.MoveCardsFromPileToPile(e.sentCards, e.fromPile, e.toPile, e.moveCardSource, false, true));
            if (e.sentCards.Count == 0)
            {
                Debug.LogError("e.sentCards was assaulted and emptied in MoveCardsFromPileToPile (report from ActuallyMoveTheCardsAndViews)");
            }

            //MovingPiles junk
            //first animation
            if (e.moveCardSource != BoardChannel.MoveCardSource.MAGIC && e.moveCardSource != BoardChannel.MoveCardSource.FREE_MAGIC)
            {
                // Non-magic moves first snap the moving pile onto the first card's position with
                // zero duration. Magic moves skip this step.
                myBus.Publish(new BoardChannel.MovingPileAnimateTo(mpile, e.sentCards[0], 0f));
            }
            mpile.FromPileModel = e.fromPile;
            myBus.Publish(new BoardChannel.UpdateMoveCardViewsFromPileToPile(e.sentCards, e.fromPile, mpile, e.moveCardSource));
            myBus.Publish(new BoardChannel.MovingPileAnimateTo(mpile, e.toPile, animTime));  //create an animation view reperesenting the tweening X seconds 
  
            // The sequence only waits animTime. Its visible motion comes from the
            // MovingPileAnimateTo event published above.
            var resultSequence = DOTween.Sequence();
            resultSequence.AppendInterval(animTime);
            var fromPileLastCardBefore = e.fromPile.GetLastCard(); //so not get false for cards coming from the discard pile and draw
            // Completion releases everything the start took, in this order: views land in toPile,
            // the callback gets true, the in-transit flags clear, the event and sequence leave the
            // queues, and the moving pile is freed unless it was reserved by the caller. After
            // that come the flip, the interactable refresh and the arrival events.
            resultSequence.OnComplete(
                () =>
                {
                    //let others know the card is moved
                    //Are they telling all the views the CardsMovedComplete? maybe we need an intermediary for that so we can control the flow better? feels like we should centralize this
                    myBus.Publish(new BoardChannel.UpdateMoveCardViewsFromPileToPile(e.sentCards, mpile, e.toPile, e.moveCardSource));

                    // The callback runs before the in-transit flags are cleared, so a move it
                    // starts for the same cards is rejected as already moving.
                    if (e.callback != null) e.callback.Invoke(true);
                    
                    foreach (var card in e.sentCards)
                    {
                        card.hasViewInTransit = false;
                    }
                    // Removing the event ends its effect on IsAnyCardMovingNowToDiscard,
                    // IsAnyCardMovingNowToFoundation and the 1.6 s slowdown.
                    moveAnimationsQueueEvents.Remove(e);
                    moveAnimationsQueue.Remove(resultSequence);                    

                    if (isReservedMPile == false)
                    {
                        mpile.SetReserved(null);
                    }
                    // The source pile's top card is flipped only if it is still the card captured
                    // when the animation started. If another move changed the pile meanwhile, no
                    // flip happens here.
                    Card currentCardInFromPile = e.fromPile.GetLastCard();                    
                    if (e.moveCardSource != BoardChannel.MoveCardSource.MAGIC && e.moveCardSource != BoardChannel.MoveCardSource.FREE_MAGIC && currentCardInFromPile == fromPileLastCardBefore)
                    {
                        e.fromPile.TurnFaceUpLastCard(withAnimation: true);
                    }
                    // Both piles are refreshed after the flip, so the newly exposed card's
                    // interactable state is included.
                    if (dealWasDone)
                    {
                        cardRules.UpdateCardsInteractableProperty(e.GetOriginalFrom(), e.moveCardSource);
                        cardRules.UpdateCardsInteractableProperty(e.toPile, e.moveCardSource);                  
                    }
                    // This arrival event is the animated counterpart of the one
                    // AtMoveCardsFromPileToPile skips for moves flagged as coming from an
                    // animation.
                    var afterCardsReachedDestination = new BoardChannel.AfterCardsReachedDestination(e.sentCards, e.fromPile, e.toPile, this, e.moveCardSource);
                    myBus.Publish(afterCardsReachedDestination);

                    if (e.toPile.pileType == CardPileType.Foundation)
                    {
                        myBus.Publish(new BoardChannel.SendToFoundationAnimationFinished());
                    }
                }
            );
            // Returned so the caller can track the sequence in moveAnimationsQueue.
            return resultSequence;
        }

        /// <summary>
        /// Scans in-flight move events. CanDoDeckReset uses it to block a reset while cards are
        /// still flying to the discard pile.
        /// </summary>
        public bool IsAnyCardMovingNowToDiscard()
        {
            foreach (var moveEvent in moveAnimationsQueueEvents)
            {
                if (moveEvent.toPile.pileType == CardPileType.Deck_Discard) return true;
            }
            return false;
        }

        /// <summary>
        /// True while any registered animated move targets a foundation, including moves whose
        /// sequence was created but has not completed.
        /// </summary>
        public bool IsAnyCardMovingNowToFoundation()
        {
            foreach (var moveEvent in moveAnimationsQueueEvents)
            {
                if (moveEvent.toPile.pileType == CardPileType.Foundation) return true;
            }
            return false;
        }

        //Do this on cliks and when we end the game abruptly
        private void StopCardAnimationQueue()
        {
            // Kill(true) completes each sequence before killing it, so its OnComplete runs: views
            // land, callbacks get true and moving piles are released, rather than cards staying
            // frozen mid-move.
            var queueSnapshot = moveAnimationsQueue.ToArray();
            for (int i = 0; i < queueSnapshot.Length; i++)
            {
                // A completing callback removes its own sequence from moveAnimationsQueue, so the
                // loop walks a copy and every sequence is killed. The Clear calls below empty the
                // lists.
                queueSnapshot[i].Kill(true);
            }
            moveAnimationsQueue.Clear();
            moveAnimationsQueueEvents.Clear();
        }

        //Later we might want to add the option to change base card animation on the fly
        private float GetAnimationDurationCard(BoardChannel.MoveCardsFromPileToPileWithAnimation e)
        {
            // Checks are made in order of precedence. A player-input move into the draw pile is a
            // deck reset (0.4 s); a magic move takes 0.7 s; a move out of the draw pile takes 0.3
            // s even when it goes to a foundation; a move to a foundation takes 0.6 s; everything
            // else takes 0.3 s.
            if (e.moveCardSource == BoardChannel.MoveCardSource.PLAYER_INPUT && e.toPile.pileType == CardPileType.Deck_Draw)
            {
                return cardAnimationDuration["player_deck_reset"];
            }
            // Because of the PLAYER_INPUT condition above, a magic move into the draw pile gets
            // 0.7 s, not 0.4 s.
            if (e.moveCardSource == BoardChannel.MoveCardSource.MAGIC || e.moveCardSource == BoardChannel.MoveCardSource.FREE_MAGIC)
            {
                return cardAnimationDuration["player_magic"];
            }
            switch (e.fromPile.pileType)
            {
                case CardPileType.Deck_Draw:                    
                    return cardAnimationDuration["player_draw"];                    
            }

            // Only Foundation changes the result here; the other cases fall through to the
            // default.
            switch (e.toPile.pileType)
            {
                case CardPileType.Foundation:
                {
                    return cardAnimationDuration["player_foundation"];
                }
                case CardPileType.Pile: break;
                case CardPileType.Moving: break;
                case CardPileType.Deck_Draw: break;
                case CardPileType.Deck_Discard: break;
            }
            return cardAnimationDuration["player_default"];            
        }

        /// <summary>
        /// Reverse lookup by reference equality over the foundation dictionary. It throws when the
        /// pile is not a foundation of this board.
        /// </summary>
        public CardSuit GetSuitForFoundationPile(CardPileModel pile)
        {
            foreach (var pair in pileFoundations)
            {
                if (pileFoundations[pair.Key] == pile)
                {
                    return pair.Key;
                }
            }
            throw new UnityException("GetSuitForFoundationPile pile not found!");
        }

        /// <summary>
        /// Returns the tableau pile's index, 0 to 6, in pilesTableau. It throws for any other pile.
        /// </summary>
        public int GetPileNumberForTableauPile(CardPileModel pile)
        {
            for (int i = 0; i < pilesTableau.Count; i++)
            {
                if (pilesTableau[i] == pile)
                {
                    return i;
                }
            }
            throw new UnityException("GetPileNumberForTableauPile pile not found!");
        }

        /// <summary>
        /// Counts sequences, not events, so a move rejected before a sequence is created never
        /// makes the board busy.
        /// </summary>
        public bool IsBoardBusyWithAnimation()
        {
            return moveAnimationsQueue != null && moveAnimationsQueue.Count > 0;
        }

        /// <summary>
        /// Ignored until the deal finishes. Afterwards, a face change refreshes the interactable
        /// flags of the pile that owns the card, announces the flip with that pile, and republishes
        /// the blocked-card count.
        /// </summary>
        public void AtCardFaceChanged(PropertyUpdateForView<CardFace> e)
        {            
            if (!dealWasDone)
            {
                return;
            }

            // The lookup throws if the sender is a card this board never mapped.
            cardRules.UpdateCardsInteractableProperty(cardModelToPileModel[e.sender as Card], BoardChannel.MoveCardSource.PLAYER_INPUT);
            myBus.Publish(new BoardChannel.AfterCardTurnFace(e.sender as Card, cardModelToPileModel[e.sender as Card], this));
            CheckBlockedCards();
        }
        
        /// <summary>
        /// Relays a card's highlight change onto the board bus, so listeners need to watch only one
        /// bus instead of 52.
        /// </summary>
        public void AtCardHighlightChanged(PropertyUpdate<CardHighlight> e)
        {
            var card = e.sender as Card;
            myBus.Publish(new BoardChannel.AfterCardHighlightChanged(card, this));   
        }
        /// <summary>
        /// Same relay for the piles that got highlight listeners in the constructor.
        /// </summary>
        public void AtPileHighlightChanged(PropertyUpdate<PileHighlight> e)
        {   
            var pile = e.sender as CardPileModel;
            myBus.Publish(new BoardChannel.AfterPileHighlightChanged(pile, this));
        }

        /// <summary>
        /// Forwards the end of the game to endGameManagerBus and reads player.isLocalPlayer for the
        /// log line, so both endGameManagerBus and player must be set.
        /// </summary>
        void AtPlayerSentAllCards(BoardChannel.PlayerSentAllCards e)
        {
            Logger.Info("UserFinishedGame with 4k - isLocal: " + this.player.isLocalPlayer);
            endGameManagerBus.Publish(new BoardChannel.UserFinishedGame(this.player, true, false));
        }
        
        public void AtPauseGame(GameChannel.PauseGame e)
        {

        }
        
        public void AtResumeGame(GameChannel.ResumeGame e)
        {

        }

        /// <summary>
        /// Before a stop, running animations are completed at once; listeners stay attached until
        /// StopGame arrives.
        /// </summary>
        protected void AtBeforeStopGame(GameChannel.BeforeStopGame e)
        {
            StopCardAnimationQueue();
        }
        /// <summary>
        /// StopGame completes the animations first, so their callbacks can still publish, and then
        /// detaches the board from both buses.
        /// </summary>
        public void AtStopGame(GameChannel.StopGame e)
        {
            StopCardAnimationQueue();
            RemoveListeners();
        }

        /// <summary>
        /// Throws rather than returning false when the map is empty. After construction the map
        /// holds every deck card, so the check matters only for an empty deck.
        /// </summary>
        public bool isMyCard(Card card)
        {
            if (cardModelToPileModel == null || cardModelToPileModel.Count == 0)
            {
                throw new UnityException("isMyCard called but cardModelToPileModel is empty (before start or after end)");
            }
            return cardModelToPileModel.ContainsKey(card);
        }

        /// <summary>
        /// Membership test by reference against allPiles, so piles from another board instance fail
        /// it.
        /// </summary>
        public bool isMyPile(CardPileModel pile)
        {
            return allPiles.Contains(pile);
        }

        /// <summary>
        /// Returns the first moving pile in list order that has no cards. With obeyReservedStatus
        /// false, a reserved empty pile may also be returned; it returns null when none qualifies.
        /// </summary>
        public MovingPileModel GetFirstFreeMovingPile(bool obeyReservedStatus = true)
        {
            foreach (var pile in pileMovingFamily)
            {
                if (pile.HasCards() == false)
                {
                    if (obeyReservedStatus == false || (obeyReservedStatus == true && pile.IsReserved() == false))
                    {
                        return pile;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Linear scan over the map keys; returns null when no mapped card matches.
        /// </summary>
        public Card GetCardBySuitAndValue(CardSuit suit, CardValue value)
        {
            foreach (Card card in this.cardModelToPileModel.Keys)
            {
                if (card.Suit == suit && card.Value == value)
                {
                    return card;
                }
            }
            return null;
        }

        /// <summary>
        /// A deck reset needs no cards flying to the discard pile, an empty draw pile unless
        /// checkDrawPile is false, and at least one card in the discard pile.
        /// </summary>
        public bool CanDoDeckReset(bool checkDrawPile = true)
        {
            if (IsAnyCardMovingNowToDiscard())
            {
                return false;
            }
            if (checkDrawPile && pileDraw.cards.Count > 0)
            {
                return false;
            }

            if (pileDiscard.GetCardsList().Count <= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Map lookup that returns null for unknown cards instead of throwing like the indexer.
        /// </summary>
        public CardPileModel GetPileForCard(Card c)
        {
            if (cardModelToPileModel.ContainsKey(c))
            {
                return cardModelToPileModel[c];
            }

            return null;
        }

        /// <summary>
        /// Scans the tableau piles' contents directly instead of using the map, and returns null
        /// when the card is not in any tableau pile.
        /// </summary>
        public CardPileModel GetTableauPileForCard(Card c)
        {
            foreach (var pile in pilesTableau)
            {
                if (pile.cards.Contains(c))
                {
                    return pile;
                }
            }

            return null;
        }

        /// <summary>
        /// Publishes the total of GetBlockedCardsCount over all tableau piles, with a flag that is
        /// true when the total is above zero.
        /// </summary>
        protected void CheckBlockedCards()
        {
            int allBlocked = 0;

            foreach (var pile in pilesTableau)
            {
                allBlocked += pile.GetBlockedCardsCount();
            }            
            myBus.Publish(new BoardChannel.CheckFaceDownCards(allBlocked > 0, allBlocked, 0));
        }

        /// <summary>
        /// Same total as CheckBlockedCards, returned without publishing.
        /// </summary>
        public int GetBlockedCardsCount()
        {
            int allBlocked = 0;
            foreach (var pile in pilesTableau)
            {
                allBlocked += pile.GetBlockedCardsCount();
            }
            return allBlocked;
        }

        /// <summary>
        /// Only sets the flag. FillFoundationsCoroutine checks it before and after each move and
        /// stops when it is set.
        /// </summary>
        void AtAutoWin(BoardChannel.AutoWin e)
        {
            this.autoWinRunning = true;
        }

        /// <summary>
        /// Guards FillFoundations against starting a second fill while one is running.
        /// </summary>
        private bool debugIsFillingFoundations = false;
        public void FillFoundations()
        {
            
            if (!this.debugIsFillingFoundations)
            {
                // The coroutine runs on the shared MonoBehaviour BelriLin.mono, because this model
                // is not a component itself.
                BelriLin.mono.StartCoroutine(FillFoundationsCoroutine());                
            }
        }
        
        /// <summary>
        /// Walks each suit's foundation and moves every card whose value is above the current top
        /// card, in ascending CardValue order, as FREE_MAGIC moves. Each move is followed by a
        /// wait, so the cards land one at a time.
        /// </summary>
        private IEnumerator FillFoundationsCoroutine()
        {
            this.debugIsFillingFoundations = true;
            foreach(var foundationPair in pileFoundations)
            {                
                // An empty foundation starts from index 0. For example, a top card whose value
                // casts to 4 starts the loop at 5 and runs to the last enum value.
                var hasLastValueIndex = -1;
                if (foundationPair.Value.GetLastCard() != null)
                {
                    var lastValue = foundationPair.Value.GetLastCard().Value;
                    hasLastValueIndex = (int) lastValue;
                }
                int cardValueCount = System.Enum.GetValues(typeof(CardValue)).Length;
                for (int i = hasLastValueIndex + 1; i < cardValueCount; i++)
                {
                    if (this.autoWinRunning)
                    {
                        yield break;
                    }
                    // Cards are found through the map, so a card is looked up wherever it is,
                    // including on the discard or draw pile.
                    var card = GetCardBySuitAndValue(foundationPair.Key, (CardValue) i);
                    if (card != null)
                    {
                        // The local player's board animates each card and waits that animation's
                        // duration, which is the magic duration for FREE_MAGIC. Other boards move
                        // each card instantly and wait the same 0.7 s.
                        if (this.player.isLocalPlayer)
                        {
                            var withAnimation = new BoardChannel.MoveCardsFromPileToPileWithAnimation(
                                card, cardModelToPileModel[card], pileFoundations[foundationPair.Key],
                                BoardChannel.MoveCardSource.FREE_MAGIC, false);
                            // Called directly rather than published, so it runs even if other
                            // listeners on myBus would react differently. Its rule check is
                            // skipped because obeyTheRules is not set by this constructor call.
                            AtMoveCardsFromPileToPileWithAnimation(withAnimation);
                            if (this.autoWinRunning)
                            {
                                yield break;
                            }
                            yield return new WaitForSeconds(GetAnimationDurationCard(withAnimation));
                        }
                        else
                        {
                            var aiNoAnimation = new BoardChannel.MoveCardsFromPileToPile(card,
                                cardModelToPileModel[card], pileFoundations[foundationPair.Key],
                                BoardChannel.MoveCardSource.FREE_MAGIC, false);
                            // Direct model move with no animation; the foundation-order check in
                            // AtMoveCardsFromPileToPile still applies.
                            AtMoveCardsFromPileToPile(aiNoAnimation);
                            if (this.autoWinRunning)
                            {
                                yield break;
                            }
                            yield return new WaitForSeconds(cardAnimationDuration["player_magic"]);
                        }
                    }
                }
            }

            // Cleared only when every suit has been walked, which allows a later FillFoundations
            // call to start again.
            this.debugIsFillingFoundations = false;
        }
    }
}
