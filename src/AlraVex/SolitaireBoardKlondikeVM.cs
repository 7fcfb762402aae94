/*
 * Builds the views of a Klondike board as attach events arrive and keeps two lookups, pile model
 * to pile view and card model to card view, that this class and the card animator share. Attach
 * handlers fill the pile lookup, and AtStartDeal checks it and starts the deal.
 * GenerateCardsAfterDeal then creates the card views over several frames and sets viewsCreated.
 * Move events are ignored until that flag is set. After that they move card views between pile
 * views, or fill view fields on the event so later listeners can use them. ReleaseObjectsToPools
 * returns views to their pools and nulls the card lookup.
 */
using Jalbelio.Events;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AlraVex
{
    /// <summary>
    /// Klondike Board graphics
    /// </summary>
    public abstract class SolitaireBoardKlondikeVM : Jalbelio.Base.LanmeLia
    {
        // Public instances defined in prefabs

        // Pile views
        public CardPileViewModel pileDrawView;
        public CardPileViewModel pileDiscardView;
        /// <summary>
        /// Replaced by a new dictionary on each AtAttachedFoundation, with one entry per CardSuit
        /// value.
        /// </summary>
        public Dictionary<CardSuit, CardPileViewModel> pileFoundationsView;
        public List<CardPileViewModel> pilesTableauView;

        /// <summary>
        /// Created empty in AtAttachedMovingLayer; moving pile views are reached through
        /// pileModelToViewModel, and AtStartDeal only checks that this is non-null for a local
        /// player.
        /// </summary>
        public List<MovingPileModel> pileMovingFamilyView { get; private set; }
        /// <summary>
        /// The attach handlers index into this dictionary, so it must be non-null before they run.
        /// AtStartDeal throws if it is still empty. The card animator uses it to reposition
        /// reserved moving piles.
        /// </summary>
        public Dictionary<CardPileModel, CardPileViewModel> pileModelToViewModel { get; protected set; }
        /// <summary>
        /// Filled in GenerateCardsAfterDeal, so it must exist before then. ReleaseObjectsToPools
        /// sets it to null, after which lookups through it fail until it is assigned again.
        /// </summary>
        public Dictionary<Card, CardViewModel> cardModelToViewModel { get; protected set; }

        protected SolitaireBoardViewPrefabs viewPrefabs;
        protected SolitaireBoardPileController pileController;
        protected SolitaireBoardPileAnimator pileAnimator;
        protected SolitaireBoardCardAnimator cardAnimator;
        protected DeckDrawAfterReset deckDrawAfterReset;
        public GameObject animationLayer { get; protected set; }

        protected SolitaireBoardModel boardModel;

        //--Event interface -------------------
        /// <summary>
        /// Counter of flags put to prevent card moving until a some status is got
        /// </summary>
        public int touchCardBlockers = 0;

        /// <summary>
        /// Stays false until every pile's cards have views; both move handlers return early until
        /// then, so moves during generation are dropped.
        /// </summary>
        protected bool viewsCreated = false;

        public abstract void Init();

        public SolitaireBoardModel getModel()
        {
            return boardModel;
        }

        public abstract void AttachModel(SolitaireBoardModel newBoardModel, GameModalKlondike gameModal = null);



        /// <summary>
        /// pileController is set up for every board, but the animators and deckDrawAfterReset only
        /// for the local player's board. Each receives the model's bus before its Init.
        /// </summary>
        protected void InitPlugins()
        {
            pileController.Init(this);

            // Card stacks
            if (boardModel.player.isLocalPlayer)
            {
                pileAnimator.solitaireBoardBus = boardModel.myBus;
                pileAnimator.Init();

                cardAnimator.boardBus = boardModel.myBus;
                // Init reserves moving piles from the model and subscribes to magic-move events,
                // so the model's moving piles must exist at this point.
                cardAnimator.Init();

                deckDrawAfterReset.AttachBoard(this);
            }
        }



        // Return if board is supposed to react on touches.
        protected bool isEnabled = true;
        public abstract bool isInBoundries(Vector3 position);


        public void AtAttachedFoundation(SolitaireChannel.AttachedFoundation e)
        {
            if (boardModel.player.isLocalPlayer)
            {
                this.Log("SBVM", "AtAttachedFoundation");
            }
            // Looping over Enum.GetValues means the prefabs and boardModel.pileFoundations must
            // cover every suit, or the indexer throws.
            pileFoundationsView = new Dictionary<CardSuit, CardPileViewModel>();
            // For each existing suit
            foreach (CardSuit suit in System.Enum.GetValues(typeof(CardSuit)))
            {
                pileFoundationsView[suit] = viewPrefabs.FillFoundation(e.view, suit);
                pileFoundationsView[suit].AttachModel(boardModel.pileFoundations[suit]);
                // The foundation prefab must carry a DrawTouchInput; it is pointed back at this
                // board and pile so touches can be routed.
                DrawTouchInput input = pileFoundationsView[suit].gameObject.GetComponent<DrawTouchInput>();
                input.boardViewModel = this;
                input.pileViewModel = pileFoundationsView[suit];

                pileModelToViewModel[boardModel.pileFoundations[suit]] = pileFoundationsView[suit];
            }
        }

        public virtual void AtAttachedTableau(SolitaireChannel.AttachedTableau e)
        {
            if (boardModel.player.isLocalPlayer)
            {
                this.Log("SBVM", "AtAttachedTableau");
            }

            pilesTableauView = new List<CardPileViewModel>();

            // Normal order
            for (int i = 0; i < boardModel.pilesTableau.Count; i++)
            {
                CardPileModel pileModel = boardModel.pilesTableau[i];
                // Passing index i keeps pilesTableauView[i] paired with
                // boardModel.pilesTableau[i].
                CardPileViewModel pileView = viewPrefabs.FillPileTableau(e.view, i);
                pileView.AttachModel(pileModel);
                DrawTouchInput input = pileView.gameObject.GetComponent<DrawTouchInput>();
                input.boardViewModel = this;
                input.pileViewModel = pileView;
                pilesTableauView.Add(pileView);
                pileModelToViewModel[pileModel] = pileView;
            }

        }

        public void AtAttachedDrawAndDiscard(SolitaireChannel.AttachedDrawAndDiscard e)
        {
            if (boardModel.player.isLocalPlayer)
            {
                this.Log("SBVM", "AtAttachedMovingLayer");
            }
            pileDrawView = viewPrefabs.FillPileDraw(e.view);
            if (pileDrawView == null)
            {
                throw new UnityException("BVM pileDrawView missing");
            }
            pileDrawView.AttachModel(boardModel.pileDraw);
            pileModelToViewModel[boardModel.pileDraw] = pileDrawView;
            // Only the draw pile is wired to DrawTouchInput here; the discard view gets just its
            // model and its lookup entry.
            DrawTouchInput drawInput = pileDrawView.gameObject.GetComponent<DrawTouchInput>();
            drawInput.boardViewModel = this;
            drawInput.pileViewModel = pileDrawView;


            pileDiscardView = viewPrefabs.FillPileDiscard(e.view);
            pileDiscardView.AttachModel(boardModel.pileDiscard);
            pileModelToViewModel[boardModel.pileDiscard] = pileDiscardView;
        }

        public virtual void AtAttachedMovingLayer(SolitaireChannel.AttachedMovingLayer e)
        {
            if (boardModel.player.isLocalPlayer)
            {
                this.Log("SBVM", "AtAttachedMovingLayer");
            }
            // Moving cards
            pileMovingFamilyView = new List<MovingPileModel>((int)boardModel.pileMovingFamilyCount);
            foreach (MovingPileModel pileModel in boardModel.pileMovingFamily)
            {
                CardPileViewModel pileView = viewPrefabs.FillPileMoving(e.view);
                pileView.AttachModel(pileModel);
                // Registering each moving pile lets the card animator find a reserved pile's view
                // and move it onto a card's position.
                pileModelToViewModel[pileModel] = pileView;
            }
        }

        public virtual IEnumerator GenerateCardsAfterDeal()
        {
            // Handles one pile per frame. For each card in pile order it creates a view, registers
            // it and hooks its input to this board and its bus. For example, a board with 13 piles
            // finishes after 13 frames.
            foreach (CardPileModel pileModel in pileModelToViewModel.Keys)
            {
                CardPileViewModel pileViewModel = pileModelToViewModel[pileModel];
                for (byte i = 0; i < pileModel.cards.Count; i++)
                {
                    CardViewModel viewCard = viewPrefabs.FillCard(pileViewModel.gameObject);
                    viewCard.AttachModel(pileModel.cards[i]);
                    cardModelToViewModel[pileModel.cards[i]] = viewCard;
                    viewCard.gameObject.GetComponent<CardViewInput>().solitaireBoardBus = boardModel.myBus;
                    viewCard.gameObject.GetComponent<CardViewInput>().boardViewModel = this;
                    pileViewModel.AddCardView(viewCard);
                }
                pileViewModel.gameObject.SetActive(true);
                // Activate and have all cards placed properly
                pileViewModel.canArrangeCards = true;
                pileViewModel.ForceArrangeCards();
                yield return null;
            }

            // Since we're done with generating pile & cards, we can move on! This helps avoiding race conditions in opponent matchmaking.
            boardModel.myBus.Publish(new BoardChannel.BoardGeneratedCards());
            viewsCreated = true;
        }

        public void AtStartDeal(SolitaireChannel.StartDeal e)
        {
            if (boardModel.player.isLocalPlayer)
            {
                this.Log("SBVM", "start deal");
            }
            // Now active
            InitPlugins();

            if (boardModel == null)
            {
                throw new UnityException("SolitaireBoard received StartDeal but no model was attached");
            }
            if (pileModelToViewModel == null || pileModelToViewModel.Count == 0)
            {
                throw new UnityException("SolitaireBoard start deal but no model to views. Missing preinit?");
            }
            // Is player is local, need to initialize more visuals
            if (boardModel.player.isLocalPlayer)
            {
                // A board that is not the local player's skips these checks, since only the local
                // board gets the animator plugins.
                if (pileMovingFamilyView == null || pileDiscardView == null || pileDrawView == null)
                {
                    throw new UnityException("SolitaireBoard start deal but no pile views. Missing preinit?");
                }
            }

            boardModel.StartDeal();
        }

        protected void AtGenerateCards(BoardChannel.GenerateCardsAfterDeal e)
        {
            // Generation spans several frames, so this returns before the views exist;
            // viewsCreated marks completion.
            StartCoroutine( GenerateCardsAfterDeal() );
        }

        public virtual void AtUpdateMoveCardViewsFromPileToPile(BoardChannel.UpdateMoveCardViewsFromPileToPile e)
        {
            if (!viewsCreated)
            {
                return;
            }

            if (pileModelToViewModel == null || pileModelToViewModel.Count == 0)
            {
                throw new UnityException("SBVM move card but missing pile views");
            }
            if (cardModelToViewModel == null || cardModelToViewModel.Count == 0)
            {
                throw new UnityException("SBVM move card but missing card views");
            }

            // Reuses one buffer per call. Clear must come before setting Capacity, because
            // Capacity below the current Count throws.
            cardViewsToMove.Clear();
            cardViewsToMove.Capacity = e.sentCards.Count;
            foreach (Card card in e.sentCards)
            {
                cardViewsToMove.Add(cardModelToViewModel[card]);
            }
            // The same list is removed from the source view and then added to the target, in the
            // order of e.sentCards.
            pileModelToViewModel[e.fromPile].RemoveCardViews(cardViewsToMove);
            pileModelToViewModel[e.toPile].AddCardViews(cardViewsToMove);

            // Special magic case - if we are a card that has moved to moving pile, make sure it's located on 0,0
            if (e.moveCardSource == BoardChannel.MoveCardSource.MAGIC || e.moveCardSource == BoardChannel.MoveCardSource.FREE_MAGIC)
            {
                // The card animator moves the reserved pile to the card's world position.
                // Resetting the first sent card to local zero keeps it where it already appeared
                // instead of being offset again.
                if (pileModelToViewModel[e.toPile].GetModel().pileType == CardPileType.Moving)
                {
                    // Reset the first card at reserved pile to 000 - otherwise there will be UI issues
                    cardModelToViewModel[e.sentCards[0]].transform.localPosition = Vector3.zero;
                }
            }
        }
        List<CardViewModel> cardViewsToMove = new List<CardViewModel>();

        public void AtMoveCardsFromPileToPileStart(BoardChannel.MoveCardsFromPileToPileStart e)
        {
            if (!viewsCreated)
            {
                return;
            }

            // Both piles must belong to this board; an event for another board's pile throws
            // instead of mixing views across boards.
            if (!boardModel.isMyPile(e.fromPile))
            {
                throw new UnityException("MoveCardsFromPileToPileStart but the fromPile is not from this board" + boardModel.ToString() + " pile " + e.fromPile.ToString());
            }
            if (!boardModel.isMyPile(e.toPile))
            {
                throw new UnityException("MoveCardsFromPileToPileStart but the fromPile is not from this board" + boardModel.ToString() + " pile " + e.toPile.ToString());
            }
            // Fill out view models
            e.fromPileVM = pileModelToViewModel[e.fromPile];
            e.toPileVM = pileModelToViewModel[e.toPile];
            e.sentCardsVM = new List<CardViewModel>(e.sentCards.Count);
            foreach (Card card in e.sentCards)
            {
                if (!boardModel.isMyCard(card))
                {
                    throw new UnityException("MoveCardsFromPileToPileStart but Card is not from this board");
                }
                e.sentCardsVM.Add(cardModelToViewModel[card]);
            }


            // A second loop runs only after sentCardsVM is complete, so each card view receives
            // the full list.
            foreach (Card card in e.sentCards)
            {
                cardModelToViewModel[card].AtMoveCardsFromPileToPileStart(e);
            }
        }


        public virtual void ReleaseObjectsToPools()
        {
            // Release cards, piles, ... to object pools
            try
            {
                // Local object pools(this will increase speed when new games are generated. Different suits will have to generate new objects.
                foreach (CardViewModel card in cardModelToViewModel.Values)
                {
                    card.ReleaseObject();
                }
                cardModelToViewModel = null;

                foreach (CardPileViewModel pile in pileModelToViewModel.Values)
                {
                    pile.ReleaseObject();
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        protected void DisableWrongMoves()
        {
            // For safety, whenever this is called, we are either losing or winning - thus disable sending wrong moves - as these would be ignored anyways
            foreach (Card card in cardModelToViewModel.Keys)
            {
                card.sendWrongMoveEvent = false;
            }
        }
    }
}
