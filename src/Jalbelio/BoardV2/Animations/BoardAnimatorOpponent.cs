/*
 * Shows an opponent's board, on which only the foundation piles are displayed. Once the game has
 * started, a move does not animate: if it is a valid move onto a foundation, only the top card of
 * that foundation is redrawn and the lower cards are hidden, and then the move is finished at
 * once. Before the game starts, moves go through the base path instead. Fading all cards in or out
 * builds a single DOTween sequence in which every visible foundation card fades at the same time,
 * with the callbacks placed around the fades.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Jalbelio;
using Jalbelio.BoardV2;
using Jalbelio.BoardV2.Animations;
using Jalbelio.BoardV2.Utils;
using UnityEngine;

namespace Jalbelio.BoardV2.Animations
{
    public class BoardAnimatorOpponent : BoardAnimatorWithoutAnimations
    {
        /// <summary>
        /// Seconds the fade-in sequence waits before it starts, so the start callback fires about
        /// 1s after FadeInAllCards is called.
        /// </summary>
        private float allCardFadeInDelay = 1f;
        private float allCardFadeInDuration = 0.75f;
        private float allCardFadeOutDuration = 0.75f;


        public BoardAnimatorOpponent(SolitaireBoardModel model) : base(model)
        {

        }

        protected override void AnimateMove(MovePayload movePayload)
        {
            // The base path does no arranging before the game starts; it only finishes the
            // payload, so the foundation-only ArrangePile below is never reached from here.
            if (!GameKlondikeBase.Instance.gameStarted)
            {
                base.AnimateMove(movePayload);
                return;
            }

            // Valid moves onto a foundation are the only ones that change what this board shows;
            // every other move just finishes and releases its payload.
            if (movePayload.isValid && movePayload.destination.type == Pile.Type.Foundation)
            {
                ArrangePile(movePayload.destination);
                OptimizePileView(movePayload.destination);
            }

            AnimateFinished(movePayload);
        }

        protected override void ArrangePile(Pile pileModel, bool updateUI = true)
        {
            // Any other pile type throws, so callers must only pass foundation piles.
            if (pileModel.type != Pile.Type.Foundation)
            {
                throw new UnityException("BoardAnimatorOpponent only knows to animate foundations!");
            }

            // Only the top card is pushed to the opponent view; an empty foundation leaves the
            // view as it is.
            if (pileModel.Count > 0)
            {
                ((SolitaireOpponentBoardView) myBoardView).UpdateCardView(pileModel.GetLastCard());
            }
        }

        /// <summary>
        /// Walks foundations only, because the override of ArrangePile throws for any other pile
        /// type.
        /// </summary>
        public override void ArrangeAllPiles()
        {
            BoardState bs = myBoard.boardController.boardState;

            List<Pile> pileList = bs.GetFoundations();
            foreach (var pile in pileList)
            {
                ArrangePile(pile);
            }
        }

        public override void FadeInAllCards(Action startCallback, Action finishCallback)
        {
            // time never changes, so every fade is inserted at position 0 and all of them run in
            // parallel. The finish callback is appended after them, at 0.75s past the 1s delay.
            float time = 0f;

            DG.Tweening.Sequence sequence = DOTween.Sequence();
            sequence.SetDelay(allCardFadeInDelay);
            sequence.AppendCallback(() =>
            {
                if (startCallback != null)
                {
                    startCallback();
                }
            });
            foreach (Pile pileView in myBoard.boardController.boardState.GetFoundations())
            {
                for (int j = 0; j < pileView.cards.Count; j++)
                {
                    Card cardView = pileView.cards[j];

                    if (cardView != null && cardView.IsValid)
                    {
                        CardView view = myBoardView.GetCardView(cardView);
                        // Lower cards hidden by OptimizePileView stay hidden; only active views
                        // are faded.
                        if (view.gameObject.activeSelf)
                        {
                            sequence.Insert(time, FadeIn(view, allCardFadeInDuration));
                        }
                    }
                }
            }
            sequence.AppendCallback(() =>
            {
                if (finishCallback != null)
                {
                    finishCallback();
                }
            });
            sequence.Play();
        }

        public override void FadeOutAllCards(Action callback)
        {
            // Same layout as the fade-in, with no delay and no start callback: all fades start at
            // 0 and the callback runs after the 0.75s fade.
            float time = 0f;
            DG.Tweening.Sequence sequence = DOTween.Sequence();
            foreach (Pile pileView in myBoard.boardController.boardState.GetFoundations())
            {
                for (int j = 0; j < pileView.cards.Count; j++)
                {
                    Card cardView = pileView.cards[j];

                    if (cardView != null && cardView.IsValid)
                    {
                        CardView view = myBoardView.GetCardView(cardView);
                        if (view.gameObject.activeSelf)
                        {
                            sequence.Insert(time, FadeOut(view, allCardFadeOutDuration));
                        }
                    }
                }
            }
            sequence.AppendCallback(() =>
            {
                if (callback != null)
                {
                    callback();
                }
            });
            sequence.Play();
        }

        /// <summary>
        /// There is no per-card ordering here; the fades above all run together.
        /// </summary>
        protected override List<List<CardView>> GetFadeAnimationOrder()
        {
            return null;
        }
    }
}
