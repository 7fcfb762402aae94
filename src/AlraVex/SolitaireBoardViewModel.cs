using System.Collections.Generic;
using Jalbelio.Events;
using UnityEngine;

namespace AlraVex
{
    /// <summary>
    /// The Klondike board view of one player on the legacy board: builds its helpers (prefab
    /// filler, pile controller and animators, deck-draw-after-reset), and follows the model's bus
    /// to create pile views as the game attaches their containers, card views after the deal, and
    /// to move card views with the model. The pile and card prefabs are set on the board prefab.
    /// </summary>
    public class SolitaireBoardViewModel : SolitaireBoardKlondikeVM
    {
        public GameObject pilePrefab;
        public GameObject cardPrefab;

        protected GameModalKlondike gameModal;

        public override void Init()
        {
            viewPrefabs = new SolitaireBoardViewPrefabs(pilePrefab, cardPrefab);
            pileController = GetOrAdd<SolitaireBoardPileController>();
            pileAnimator = GetOrAdd<SolitaireBoardPileAnimator>();
            pileAnimator.boardViewModel = this;
            cardAnimator = GetOrAdd<SolitaireBoardCardAnimator>();
            cardAnimator.boardViewModel = this;
            deckDrawAfterReset = GetOrAdd<DeckDrawAfterReset>();

            pileModelToViewModel = new Dictionary<CardPileModel, CardPileViewModel>();
            cardModelToViewModel = new Dictionary<Card, CardViewModel>();

            // Cards in flight are drawn above the piles, in the "AnimationLayer" child when the
            // board has one.
            Transform layer = transform.Find("AnimationLayer");
            animationLayer = layer != null ? layer.gameObject : gameObject;
            viewsCreated = false;
        }

        public override void AttachModel(SolitaireBoardModel newBoardModel, GameModalKlondike gameModal = null)
        {
            if (boardModel != null)
            {
                boardModel.myBus.RemoveAllListeners(this);
            }
            boardModel = newBoardModel;
            this.gameModal = gameModal;
            if (pileModelToViewModel == null)
            {
                Init();
            }

            IEventBus bus = boardModel.myBus;
            bus.AddListener<SolitaireChannel.AttachedFoundation>(this, AtAttachedFoundation);
            bus.AddListener<SolitaireChannel.AttachedTableau>(this, AtAttachedTableau);
            bus.AddListener<SolitaireChannel.AttachedDrawAndDiscard>(this, AtAttachedDrawAndDiscard);
            bus.AddListener<SolitaireChannel.AttachedMovingLayer>(this, AtAttachedMovingLayer);
            bus.AddListener<SolitaireChannel.StartDeal>(this, AtStartDeal);
            bus.AddListener<BoardChannel.GenerateCardsAfterDeal>(this, AtGenerateCards);
            bus.AddListener<BoardChannel.UpdateMoveCardViewsFromPileToPile>(this, AtUpdateMoveCardViewsFromPileToPile);
            bus.AddListener<BoardChannel.MoveCardsFromPileToPileStart>(this, AtMoveCardsFromPileToPileStart);
        }

        /// <summary>
        /// True when the position lies inside the board's rectangle in world space.
        /// </summary>
        public override bool isInBoundries(Vector3 position)
        {
            RectTransform rect = GetComponent<RectTransform>();
            if (rect == null)
            {
                return isEnabled;
            }
            Vector3[] corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            return isEnabled && position.x >= corners[0].x && position.x <= corners[2].x
                && position.y >= corners[0].y && position.y <= corners[2].y;
        }

        public override void ReleaseObjectsToPools()
        {
            if (boardModel != null)
            {
                boardModel.myBus.RemoveAllListeners(this);
            }
            if (cardModelToViewModel != null && pileModelToViewModel != null)
            {
                base.ReleaseObjectsToPools();
            }
            pileModelToViewModel = null;
            cardModelToViewModel = null;
        }

        private T GetOrAdd<T>() where T : Component
        {
            T component = GetComponent<T>();
            if (component == null)
            {
                component = gameObject.AddComponent<T>();
            }
            return component;
        }
    }
}
