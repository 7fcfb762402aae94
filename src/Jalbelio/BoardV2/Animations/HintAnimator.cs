/*
 * Plays the on-board hint for a suggested move. A card move or draw hint shakes the source card,
 * then slides a faded copy of it toward the destination; the copy ignores input. A deck-reset hint
 * shakes the draw pile, and magic and reshuffle hints are passed to their buttons over the message
 * bus. The DOTween sequences add themselves to runningHintAnimations when they start. When they
 * complete, they remove themselves, publish a finish message and release the payload. Highlights
 * turned on by a hint stay on until CancelHintAnimation, which kills playing sequences, clears
 * highlights and asks the buttons to stop.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Jalbelio.BoardV2.Hint;
using Jalbelio.TelvoZo;
using Jalbelio.Utils;
using UnityEngine;
using UnityEngine.UI;


namespace Jalbelio.BoardV2.Animations
{
	public class HintAnimator : SolitaireBoardComponent
	{
        /// <summary>
        /// Scale the shake shrinks to in its first 0.2 seconds; used for both the card and the
        /// draw-pile hints.
        /// </summary>
        private const float minScaleMagicAnimation = 0.9f;
        private const float hintMoveAnimationDuration = 1.5f;
        /// <summary>
        /// Alpha the moving card copy fades to over the same 1.5 seconds as the move.
        /// </summary>
        private const float hintMoveAnimationFinalAlpha = 0.3f;
    
        /// <summary>
        /// Sequences that have started and not yet completed: an entry is added in OnStart and
        /// removed in OnComplete.
        /// </summary>
        private List<Tween> runningHintAnimations;
        /// <summary>
        /// Views highlighted by a hint, each added once; they are switched off only in
        /// CancelHintAnimation, not when a sequence completes.
        /// </summary>
        private List<PileView> highlightedPiles;
        private List<CardView> highlightedCards;

		/************************************/

		public HintAnimator(SolitaireBoardModel boardModel): base(boardModel)
        {
            runningHintAnimations = new List<Tween>();
            highlightedPiles = new List<PileView>();
            highlightedCards = new List<CardView>();
		}

		/// <summary>
		/// Empties and nulls the three lists, so the animator can't animate or cancel hints after
		/// release.
		/// </summary>
		protected override void CustomRelease()
		{
            runningHintAnimations.Clear();
			runningHintAnimations = null;
            highlightedPiles.Clear();
            highlightedPiles = null;
            highlightedCards.Clear();
            highlightedCards = null;
        }

        /// <summary>
        /// The payload must be a Hint, or the cast throws. Move and reset hints build a sequence
        /// that is started here. Magic and reshuffle hints have no tween to release the payload
        /// later, so they release it at once. Any other type throws.
        /// </summary>
        public void AnimateHint(MovePayload movePayload)
        {
            Hint.Hint hintMovePayload = (Jalbelio.BoardV2.Hint.Hint)movePayload;
            switch (hintMovePayload.type)
            {
                case HintPowerUp.HintType.CardMove:
                case HintPowerUp.HintType.DrawCard:
                    AnimateMoveHint(hintMovePayload).Play<Tween>();
                    break;
                case HintPowerUp.HintType.ResetDeck:
                    AnimateResetDeckHint(hintMovePayload).Play<Tween>();
                    break;
                case HintPowerUp.HintType.Magic:
                    AnimateMagicHint(hintMovePayload);
                    break;
                case HintPowerUp.HintType.Reshuffle:
                    AnimateReshuffleHint(hintMovePayload);
                    break;
                default:
                    throw new UnityException("Unknown hint type to animate: " + hintMovePayload.type.ToString());
            }
        }

        private Tween AnimateMoveHint(Hint.Hint hintMovePayload)
        {
            string animFeatureName = "hint_card_move_" + hintMovePayload.source.type + "_" + hintMovePayload.destination.type;
            CardView sourceCardView = myBoardView.GetCardView(hintMovePayload.cards[0]);
            // Zeroes the real card's rotation so the shake, which swings to ±3 degrees and back to
            // zero, starts from a straight card.
            sourceCardView.transform.localRotation = Quaternion.identity;
            // The copy is created inactive and only shown after the shake, so the player first
            // sees the real card wiggle.
            CardView sourceCardCopy = CopyCardForHint(hintMovePayload);
            PileView destCardView = myBoardView.GetPileView(hintMovePayload.destination);
            Vector3[] destPositions = myBoardView.pileViewHeightCalculator.GetCardPositions(destCardView.myPile);

            Vector3 hintDestination = myBoardView.GetHintDestination(hintMovePayload, destPositions);

            // The copy goes into a temporary container on the animation layer; OnComplete removes
            // that container after the copy is released.
            Transform dummy = myBoardView.GetDummyContainerOnAnimationLayer(animFeatureName, hintMovePayload);
            sourceCardCopy.transform.SetParent(dummy);
            // Position is set after reparenting, so the copy sits exactly over the real card in
            // world space.
            sourceCardCopy.transform.position = sourceCardView.transform.position;
            sourceCardCopy.transform.localScale = Vector3.one;

            Sequence hintSequence = DOTween.Sequence();
            // Registration happens in OnStart, so a sequence counts as running only once DOTween
            // actually starts it.
            hintSequence.OnStart(() =>
            {
                HintAnimationStart(hintMovePayload, sourceCardCopy.gameObject, hintSequence);
            });
            hintSequence.AppendCallback(() => {
                sourceCardView.SetHighlight(true);
                if(!highlightedCards.Contains(sourceCardView))
                {
                    highlightedCards.Add(sourceCardView);
                }
            });
            // The shake takes 0.96 seconds, so the copy appears at 0.96.
            hintSequence.Append(DoHintRotateAnimation(sourceCardView.transform, minScaleMagicAnimation));
            hintSequence.AppendCallback(() => {
                sourceCardCopy.gameObject.SetActive(true);
            });
            // Appended after the shake, the move runs from 0.96 to 2.46 seconds.
            hintSequence.Append(sourceCardCopy.transform.DoMoveXY(hintDestination, hintMoveAnimationDuration, Ease.OutCubic));
            // Inserted at an absolute 1 second, the fade runs from 1.0 to 2.5, starting just after
            // the move and ending just after it.
            hintSequence.Insert(1, sourceCardCopy.animationContainer.GetComponent<CanvasGroup>().DOFade(hintMoveAnimationFinalAlpha, hintMoveAnimationDuration));
            // Completion releases the payload and the card copy, then the container that held it.
            hintSequence.OnComplete(() => {
                HintAnimationFinish(hintMovePayload, sourceCardCopy.gameObject, hintSequence);
                myBoardView.RemoveDummyContainer(dummy);
            });
            return hintSequence;
        }

        private Tween AnimateResetDeckHint(Hint.Hint hintMovePayload)
        {
            PileView drawPile = myBoardView.GetPileView(myBoard.boardController.boardState.GetDrawPile());
            Sequence hintSequence = DOTween.Sequence();
            hintSequence.OnStart(() =>
            {
                HintAnimationStart(hintMovePayload, drawPile.gameObject, hintSequence);
            });
            hintSequence.AppendCallback(() => {
                drawPile.SetHighlight(true);
                if (!highlightedPiles.Contains(drawPile))
                {
                    highlightedPiles.Add(drawPile);
                }
            });
            hintSequence.Append(DoHintRotateAnimation(drawPile.containerDraw.transform, minScaleMagicAnimation));
            hintSequence.OnComplete(() => {
                HintAnimationFinish(hintMovePayload, drawPile.gameObject, hintSequence);
            });
            // Left paused so that AnimateHint's Play is what starts it.
            hintSequence.Pause();
            return hintSequence;
        }
	
        private void AnimateMagicHint(Hint.Hint hintMovePayload)
        {
            // No tween is involved here, so the payload is released immediately.
            myBoard.myBus.Publish(new BoardV2Channel.AnimateMagicButtonHint());
            hintMovePayload.Release();
        }

        private void AnimateReshuffleHint(Hint.Hint hintMovePayload)
        {
            myBoard.myBus.Publish(new BoardV2Channel.AnimateReshuffleButtonHint());
            hintMovePayload.Release();
        }

        /// <summary>
        /// Kill(true) completes each playing sequence before killing it, so its OnComplete runs and
        /// removes it from runningHintAnimations. Iterating a copy keeps that removal from changing
        /// the list being enumerated. Sequences that aren't playing are only dropped from the list.
        /// </summary>
        public void CancelHintAnimation()
        {
            bool cancelled = false;
            List<Tween> runningHintAnimationsCopy = new List<Tween>(runningHintAnimations);
            foreach(Tween t in runningHintAnimationsCopy)
            {
                if(t.IsPlaying())
                {
                    t.Kill(true);
                    cancelled = true;
                }
            }
            runningHintAnimations.Clear();

            foreach (PileView pile in highlightedPiles)
            {
                // A true result from SetHighlight also counts as a cancelled hint.
                bool cancelledPile = pile.SetHighlight(false);
                if(cancelledPile && !cancelled) cancelled = true;
            }
            highlightedPiles.Clear();

            foreach (CardView card in highlightedCards)
            {
                bool cancelledCard = card.SetHighlight(false);
                if (cancelledCard && !cancelled) cancelled = true;
            }
            highlightedCards.Clear();

            // The flag is read right after both Publish calls, so a button callback can set it
            // only if it runs during Publish; a later callback has no effect.
            myBoard.myBus.Publish(new BoardV2Channel.CancelMagicButtonHint((animationCancelled) => {
                if (animationCancelled)
                {
                    cancelled = true;
                }
            }));
            myBoard.myBus.Publish(new BoardV2Channel.CancelReshuffleButtonHint((animationCancelled) => {
                if(animationCancelled)
                {
                    cancelled = true;
                }
            }));

            // HintAnimationCancelled is published only when something was actually stopped.
            if(cancelled)
            {
                myBoard.myBus.Publish(new BoardChannel.HintAnimationCancelled());
            }
        }

        private void HintAnimationStart(Hint.Hint hintMovePayload, GameObject animatedGO, Tween tween)
        {
            runningHintAnimations.Add(tween);
            myBoard.myBus.Publish(new BoardChannel.HintAnimationStart(hintMovePayload.type, animatedGO));
        }

        private void HintAnimationFinish(Hint.Hint hintMovePayload, GameObject animatedGO, Tween tween)
        {
            runningHintAnimations.Remove(tween);
            myBoard.myBus.Publish(new BoardChannel.HintAnimationFinish(hintMovePayload.type, animatedGO));
            // Move and reset payloads are released here; magic and reshuffle payloads are released
            // in their own methods.
            hintMovePayload.Release();
            // When the animated object is a card view, as the hint copy is, it is released as
            // well.
            CardView cardView = animatedGO.GetComponent<CardView>();
            if (cardView != null)
            {
                cardView.ReleaseObject();
            }
        }

        /// <summary>
        /// Builds a paused shake: shrink to scaleMin while rotating to +3 degrees (0.2s), grow to
        /// 1.1 while swinging to −3 (0.08s), then three swings of 0.08s each way (0.48s). It
        /// finishes with 0.1s back to scale 1 and 0.1s back to zero rotation, 0.96 seconds in all.
        /// </summary>
        private Tween DoHintRotateAnimation(Transform shakeObject, float scaleMin = 0.9f)
        {
            Sequence seq = DOTween.Sequence();
            Vector3 rot_pos = new Vector3(0, 0, 3);
            Vector3 rot_neg = new Vector3(0, 0, -3);
            seq.Append(shakeObject.DOScale(scaleMin, 0.2f))
                .Insert(0f, shakeObject.DOLocalRotate(rot_pos, 0.2f, RotateMode.Fast))
                .Append(shakeObject.DOScale(1.1f, 0.08f))
                .Insert(0.2f, shakeObject.DOLocalRotate(rot_neg, 0.08f, RotateMode.Fast));

            int rotateCount = 3;
            for (int i = 0; i < rotateCount; i++)
            {
                seq.Append(shakeObject.DOLocalRotate(rot_neg, 0.08f, RotateMode.Fast))
                    .Append(shakeObject.DOLocalRotate(rot_pos, 0.08f, RotateMode.Fast));
            }

                // Ending at scale 1 and zero local rotation restores a target that started
                // unrotated at scale 1.
                seq.Append(shakeObject.DOScale(1f, 0.1f))
                .Append(shakeObject.DOLocalRotate(Vector3.zero, 0.1f, RotateMode.Fast));
            seq.Pause();
            return seq;
        }

        /// <summary>
        /// Spawns a pooled Card prefab and attaches a clone of the first hinted card, so the copy
        /// never touches the model's own card. Only move and draw hints are handled: other types
        /// throw, and so does an empty or null card list. The copy comes back highlighted, fully
        /// opaque, with input off and inactive.
        /// </summary>
        private CardView CopyCardForHint(Hint.Hint hintMovePayload)
        {
            GameObject cardGO = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("Card", "Card", null));
            CardView cvHint = null;
            switch(hintMovePayload.type)
            {
                case HintPowerUp.HintType.CardMove:
                case HintPowerUp.HintType.DrawCard:
                    if(hintMovePayload.cards == null || hintMovePayload.cards.Count == 0)
                    {
                        throw new UnityException("Trying to get card from empty hint move payload!");
                    }
                    Card card = hintMovePayload.cards[0].Clone();
                    cvHint = cardGO.GetComponent<CardView>() as CardView;
                    cvHint.AttachCard(card);
                    cvHint.SetHighlight(true);
                    CanvasGroup cg = cvHint.animationContainer.GetComponent<CanvasGroup>();
                    cg.alpha = 1;
                    CardViewInput cvi = cardGO.GetComponent<CardViewInput>();
                    cvi.inputEnabled = false;
                    cardGO.gameObject.SetActive(false);
                    break;
                default:
                    throw new UnityException(hintMovePayload.type + " not implemented!");
            }

            return cvHint;
        }
    }
}
