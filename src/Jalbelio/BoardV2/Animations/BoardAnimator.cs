/*
 * Turns board-model move payloads into DOTween card animations once the game has started, choosing
 * a flip, move, grow, shake, deck reset, magic reveal or light-card animation from the payload's
 * validity and move type. Most animations are built paused, then either played at once or handed
 * to one of two AnimationQueue instances so deck-reset and light-card steps run in sequence. Flags
 * for a running deck draw, an undo of a deck draw and a magic reveal send later payloads into
 * those queues or lengthen their delays. Multi-card moves keep a per-payload counter, so the
 * payload is finished, its piles unlocked and it is released after the last card's internal tween
 * completes. It also orders the fade in and fade out of all cards by rows.
 */
using DG.Tweening;
using Jalbelio.BoardV2.Animations;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.BoardV2.Animations {
  public class BoardAnimator : BoardAnimatorWithoutAnimations {
    /// <summary>
    /// Appended between the setup callback and the playing of the per-card tweens, so re-parented
    /// and rearranged views settle first. At 0.1 seconds it covers several frames at common frame
    /// rates, not just one.
    /// </summary>
    private const float oneFrameDelay = 0.1f;

    #region Animation Settings
    /// <summary>
    /// Total flip time. AnimateCardFlip spends 45% turning to edge-on and 55% turning back: 0.09 s
    /// and then 0.11 s.
    /// </summary>
    private float flipAnimationDuration = 0.2f;
    /// <summary>
    /// Peak scale of the foundation grow. The card scales up to 1.25 in the first 45% of the move
    /// and back to 1 in the rest.
    /// </summary>
    private float growAnimationMaxSize = 1.25f;
    /// <summary>
    /// The wrong-move shake runs this many right-left pairs of wrongAnimationLoopDuration each,
    /// then a half-length return. With 2 loops at 0.04 s that is 2*2*0.04 + 0.02 = 0.18 s after the
    /// start delay.
    /// </summary>
    private int wrongAnimationLoops = 2;
    private float wrongAnimationLoopDuration = 0.04f;
    /// <summary>
    /// Shake offset as a fraction of the card's animation rect width. A 100-unit-wide card moves to
    /// +5 and -5.
    /// </summary>
    private float wrongAnimationDistancePercentage = 0.05f;
    /// <summary>
    /// SetDelay on the fade-in sequence, so the start callback and every row wait this long after
    /// FadeInAllCards is called.
    /// </summary>
    private float allCardFadeInDelay = 1f;
    private float allCardFadeInDuration = 0.75f;
    private float allCardFadeOutDuration = 0.75f;
    #endregion

    /// <summary>
    /// Set when a deck-reset sequence is built and cleared when it completes. While set, discard
    /// flips, magnet flips and draw-to-discard moves are queued behind the reset instead of playing
    /// at once.
    /// </summary>
    private bool deckDrawAnimationRunning;
    /// <summary>
    /// Set by DoUndoDrawDeckReset and AnimateUndoDrawDeckReset. Cleared only in the completion of
    /// the undo deck-reset sequence. While set, flips from the draw pile are skipped and
    /// discard-to-draw moves are inserted into the deck queue.
    /// </summary>
    private bool undoDeckDrawAnimationRunning;
    private HintAnimator hintAnimator;
    private LightCardAnimator lightAnimator;
    /// <summary>
    /// True from DoMagic, with reveal enabled, until a reveal internal tween completes. Flips of
    /// non-light cards built meanwhile wait an extra magicCardRevealDuration.
    /// </summary>
    private bool revealMagicAnimationRunning;

    /// <summary>
    /// Orders deck-reset, undo deck-reset and the moves and flips that arrive while either runs.
    /// Some payloads use InsertAnimation and others AppendAnimation, so the branch chosen decides
    /// where they land.
    /// </summary>
    private AnimationQueue deckResetAnimationQueue = new AnimationQueue();
    /// <summary>
    /// Serialises light-card flips and light-card move-and-grow animations.
    /// </summary>
    private AnimationQueue lightCardRevealAnimationQueue = new AnimationQueue();
    /// <summary>
    /// Internal per-card tweens still running for each payload. AddInternalTween raises the count
    /// and InternalTweenFinished lowers it. The payload is cleaned up when its count reaches zero.
    /// Entries are not removed at zero; CustomRelease clears them all.
    /// </summary>
    private Dictionary<MovePayload, int> runningInternalAnimations = new Dictionary<MovePayload, int>();
    /// <summary>
    /// DragStart payloads wait here unreleased until a DragEnd whose first card is the same object
    /// finishes them.
    /// </summary>
    private List<MovePayload> currentDraggingPayloads = new List<MovePayload>();

    public BoardAnimator(SolitaireBoardModel model) : base(model) {
      hintAnimator = new HintAnimator(model);
      lightAnimator = new LightCardAnimator(model);
    }

    /// <summary>
    /// Before the game has started, every payload goes to the base class. After that, hint payloads
    /// go to the hint animator whatever their validity, and the rest split on isValid and move
    /// type. Default branches finish the payload at once without unlocking piles.
    /// </summary>
    protected override void AnimateMove(MovePayload movePayload) {
      if (!GameKlondikeBase.Instance.gameStarted) {
        base.AnimateMove(movePayload);
        return;
      }

      if (movePayload.moveCardSource == MovePayload.Source.Hint) {
        hintAnimator.AnimateHint(movePayload);
        return;
      }

      if (movePayload.isValid) {
        switch (movePayload.moveCardType) {
          case MovePayload.Type.FaceUp:
          case MovePayload.Type.FaceDown:
            DoCardFlip(movePayload, flipAnimationDuration);
            break;

          case MovePayload.Type.PileToPile:
          case MovePayload.Type.CardTap:
            DoCardMoveRegular(movePayload, GetCardAnimationDuration(movePayload));
            break;

          // The matching DragStart is finished first, which fires its callback and releases its
          // locked piles, before the drop animation is built.
          case MovePayload.Type.DragEnd:
            ReleaseDragStartAnimation(movePayload);
            DoCardMoveRegular(movePayload, GetCardAnimationDuration(movePayload));
            break;

          case MovePayload.Type.DrawDeckReset:
            DoDrawDeckReset(movePayload, GetCardAnimationDuration(movePayload));
            break;

          // Only an undo of a deck reset animates here; see DoUndo.
          case MovePayload.Type.Undo:
            DoUndo(movePayload);
            break;

          case MovePayload.Type.Magic:
          case MovePayload.Type.FreeMagic:
            DoMagic(movePayload, GetCardAnimationDuration(movePayload));
            break;

          case MovePayload.Type.LightCardGrow:
            DoLightCardMoveAndGrow(movePayload, GetCardAnimationDuration(movePayload));
            break;

          // Only recorded. Its callback and release wait for the matching DragEnd in
          // ReleaseDragStartAnimation.
          case MovePayload.Type.DragStart:
            currentDraggingPayloads.Add(movePayload);
            break;

          default:
            CleanupMovePayloadAtAnimationFinish(movePayload, false);
            break;
        }
      }
      else {
        switch (movePayload.moveCardType) {
          // An invalid drop still runs the regular move. That move re-arranges source and
          // destination from the board state and slides the dragged cards to the positions it
          // gives.
          case MovePayload.Type.DragEnd:
            ReleaseDragStartAnimation(movePayload);
            AnimateCardsMoveRegular(movePayload, GetCardAnimationDuration(movePayload)).Play();
            break;

          case MovePayload.Type.DragStart:
          case MovePayload.Type.CardTap:
            // Null-conditional because AnimateWrongMove returns null when it has already finished
            // the payload, for a face-down card or a one-way foundation source.
            AnimateWrongMove(movePayload)?.Play();
            break;

          default:
            CleanupMovePayloadAtAnimationFinish(movePayload, false);
            break;
        }
      }
    }

    #region Update Animations Dict
    /// <summary>
    /// Kills tweens already registered on these cards for this payload, then registers the given
    /// tween as their current animation. Called when a sequence's start delay ends.
    /// </summary>
    private void UpdateAnimatingCards(MovePayload movePayload, Tween animation) {
      var cardViews = myBoardView.GetCardViews(movePayload.cards);
      KillRunningAnimations(cardViews, movePayload);
      AddAnimatingCards(cardViews, movePayload, animation);
    }

    private void UpdateAnimatingCard(CardView cardView, Tween animation, MovePayload movePayload) {
      KillRunningAnimations(cardView, movePayload);
      AddAnimatingCard(cardView, movePayload, animation);
    }

    /// <summary>
    /// Registers the tween in the all-animations record without killing anything. Used from
    /// OnStart, before the start delay has elapsed.
    /// </summary>
    private void UpdateCardInAllAnimations(CardView cardView, Tween animation, MovePayload movePayload) {
      AddAnimatingCardInAllAnimations(cardView, movePayload, animation);
    }

    private void UpdateCardInAllAnimations(MovePayload movePayload, Tween animation) {
      var cardViews = myBoardView.GetCardViews(movePayload.cards);
      AddAnimatingCardsInAllAnimations(cardViews, movePayload, animation);
    }

    /// <summary>
    /// Unregisters the finished tween from every card in the payload. Called from completion
    /// handlers before the payload is cleaned up.
    /// </summary>
    private void UpdateAnimatingCardsAtAnimationFinish(MovePayload movePayload, Tween animation) {
      var cardViews = myBoardView.GetCardViews(movePayload.cards);
      RemoveAnimatingCards(cardViews, animation);
    }
    #endregion

    #region Do Move Types
    /// <summary>
    /// Order matters: the finished callback fires first, then piles are optionally unlocked, then
    /// the payload is released. The payload must not be touched after this returns.
    /// </summary>
    private void CleanupMovePayloadAtAnimationFinish(MovePayload movePayload, bool releaseLockedPiles) {
      movePayload.TriggerAnimationFinishedCallback();
      if (releaseLockedPiles) {
        ReleaseLockedPiles(movePayload);
      }
      movePayload.Release();
    }

    /// <summary>
    /// Routing example: a flip onto the discard pile during a deck reset is inserted into the deck
    /// queue. Any flip during an undo deck reset is appended to it. A light-card flip goes to the
    /// light queue. Any other flip plays at once. Null-conditional because AnimateCardFlip may
    /// clean up and return null.
    /// </summary>
    private void DoCardFlip(MovePayload movePayload, float duration) {
      if (deckDrawAnimationRunning && movePayload.destination.type == Pile.Type.DeckDiscard) {
        deckResetAnimationQueue.InsertAnimation(AnimateCardFlip(movePayload, duration));
      }
      else if (deckDrawAnimationRunning && movePayload.moveCardSource == MovePayload.Source.Magnet) {
        deckResetAnimationQueue.InsertAnimation(AnimateCardFlip(movePayload, duration));
      }
      else if (undoDeckDrawAnimationRunning) {
        deckResetAnimationQueue.AppendAnimation(AnimateCardFlip(movePayload, duration));
      }
      else if (movePayload.cards[0].AsLightCard != null) {
        lightCardRevealAnimationQueue.AppendAnimation(AnimateCardFlip(movePayload, duration));
      }
      else {
        AnimateCardFlip(movePayload, duration)?.Play();
      }
    }

    /// <summary>
    /// Undo payloads of any other original type are finished immediately and their piles released,
    /// without animating here.
    /// </summary>
    private void DoUndo(MovePayload movePayload) {
      UndoMovePayload undoPayload = (UndoMovePayload)movePayload;
      if (undoPayload.originalType == MovePayload.Type.DrawDeckReset) {
        DoUndoDrawDeckReset(movePayload);
      }
      else {
        CleanupMovePayloadAtAnimationFinish(movePayload, true);
      }
    }

    /// <summary>
    /// Raises the undo flag and blocks Undo before the undo's card moves arrive, so
    /// DoCardMoveRegular and DoCardFlip route them into the deck queue. The flag is cleared only
    /// when AnimateUndoDrawDeckReset completes.
    /// </summary>
    private void DoUndoDrawDeckReset(MovePayload movePayload) {
      undoDeckDrawAnimationRunning = true;
      myBoard.managers.inputBlocker.DisableItem(InputBlocker.BlockedComponent.Undo, this);
      CleanupMovePayloadAtAnimationFinish(movePayload, true);
    }

    /// <summary>
    /// revealMagicCardAnimation comes from the base class. Without it, magic moves behave like
    /// regular moves: they grow into a foundation and slide elsewhere. With it, the running flag is
    /// set before playing so that flips built meanwhile wait for the lift.
    /// </summary>
    private void DoMagic(MovePayload movePayload, float duration) {
      if (!revealMagicCardAnimation) {
        if (movePayload.destination.type == Pile.Type.Foundation) {
          AnimateCardsMoveAndGrowRegular(movePayload, duration).Play();
        }
        else {
          AnimateCardsMoveRegular(movePayload, duration).Play();
        }
      }
      else {
        revealMagicAnimationRunning = true;
        if (movePayload.destination.type == Pile.Type.Foundation) {
          AnimateMagicRevealAndMoveAndGrow(movePayload).Play();
        }
        else {
          AnimateMagicRevealAndMove(movePayload).Play();
        }
      }
    }

    /// <summary>
    /// An undo-sourced reset during an undo deck draw joins the queue. Any other reset clears the
    /// queue first and then appends a fresh reset animation.
    /// </summary>
    private void DoDrawDeckReset(MovePayload movePayload, float duration) {
      if (undoDeckDrawAnimationRunning && movePayload.moveCardSource == MovePayload.Source.Undo) {
        deckResetAnimationQueue.AppendAnimation(AnimateUndoDrawDeckReset(movePayload, duration));
      }
      else {
        deckResetAnimationQueue.Clear();
        deckResetAnimationQueue.AppendAnimation(AnimateDrawDeckReset(movePayload, duration));
      }
    }

    /// <summary>
    /// Checked in order. A draw-to-discard move during a deck reset is appended to the queue, and
    /// so is a magnet discard-to-foundation move. A discard-to-draw move during an undo reset is
    /// inserted. A non-drag move to a foundation grows. Everything else slides. A DragEnd onto a
    /// foundation therefore does not grow.
    /// </summary>
    private void DoCardMoveRegular(MovePayload movePayload, float duration) {
      if (deckDrawAnimationRunning && movePayload.source.type == Pile.Type.DeckDraw && movePayload.destination.type == Pile.Type.DeckDiscard) {
        deckResetAnimationQueue.AppendAnimation(AnimateCardsMoveRegular(movePayload, duration));
      }
      else if (deckDrawAnimationRunning && movePayload.moveCardSource == MovePayload.Source.Magnet && movePayload.source.type == Pile.Type.DeckDiscard && movePayload.destination.type == Pile.Type.Foundation) {
        deckResetAnimationQueue.AppendAnimation(AnimateCardsMoveRegular(movePayload, duration));
      }
      else if (undoDeckDrawAnimationRunning && movePayload.source.type == Pile.Type.DeckDiscard && movePayload.destination.type == Pile.Type.DeckDraw) {
        deckResetAnimationQueue.InsertAnimation(AnimateCardsMoveRegular(movePayload, duration));
      }
      else if (movePayload.destination.type == Pile.Type.Foundation && movePayload.moveCardType != MovePayload.Type.DragEnd) {
        AnimateCardsMoveAndGrowRegular(movePayload, duration).Play();
      }
      else {
        AnimateCardsMoveRegular(movePayload, duration).Play();
      }
    }

    private void DoLightCardMoveAndGrow(MovePayload movePayload, float duration) {
      lightCardRevealAnimationQueue.AppendAnimation(AnimateLightCardMoveAndGrow(movePayload, duration));
    }
    #endregion

    #region Do Move Animations
    /// <summary>
    /// Shared outer sequence for multi-card moves. OnStart builds one paused internal tween per
    /// card, counts it, and registers it. After the start delay, a callback kills older tweens,
    /// re-parents each animation container, optionally locks DeckDraw, re-arranges both piles from
    /// the board state and prepares a dummy per card. After one frame delay the internal tweens are
    /// played. The outer length is start delay + 0.1 + duration, e.g. 0 + 0.1 + 0.3 = 0.4 s. The
    /// payload itself is finished by InternalTweenFinished, not by this sequence.
    /// </summary>
    private Tween AnimateCardsGeneric(string animationID, System.Func<CardView, int, MovePayload, float, Transform[], Tween> internaltween, MovePayload movePayload, float duration) {
      // Filled by index in the setup callback. Each internal tween's OnComplete removes its own
      // dummy with the same index.
      Transform[] dummys = new Transform[movePayload.cards.Count];
      Tween[] internalTweens = new Tween[movePayload.cards.Count];
      Sequence s = DOTween.Sequence()
        .SetId(animationID)
        .OnStart(() => {
          for (int i = 0; i < movePayload.cards.Count; i++) {
            Card card = movePayload.cards[i];
            CardView cardView = myBoardView.GetCardView(card);
            internalTweens[i] = internaltween(cardView, i, movePayload, duration, dummys);
            // One count per card: a three-card move counts 3, so cleanup waits for all three
            // internal tweens.
            AddInternalTween(movePayload);
            UpdateCardInAllAnimations(cardView, internalTweens[i], movePayload);
          }
        })
        .AppendInterval(movePayload.animationStartDelay)
        .AppendCallback(() => {
          for (int i = 0; i < movePayload.cards.Count; i++) {
            Card card = movePayload.cards[i];
            CardView cardView = myBoardView.GetCardView(card);
            UpdateAnimatingCard(cardView, internalTweens[i], movePayload);
            // The animation container moves to the board's animation layer before the piles are
            // re-arranged. The card's visible part therefore stays put while its view changes
            // pile, and the internal tween then slides it to local zero.
            cardView.animationContainer.SetParent(myBoardView.animationContainer);
            cardView.animationContainer.ResetLocalPositionZ();
          }
          // Paired with the UnlockItem in InternalTweenFinished. Both use the payload as owner and
          // the same check.
          if (CheckIfShouldLockDeckReset(movePayload)) {
            myBoard.managers.inputBlocker.DisableItem(InputBlocker.BlockedComponent.DeckDraw, movePayload);
          }
          ArrangePileUsingBoardState(movePayload.source, movePayload, false);
          ArrangePileUsingBoardState(movePayload.destination, movePayload, false);
          for (int i = 0; i < movePayload.cards.Count; i++) {
            Card card = movePayload.cards[i];
            CardView cardView = myBoardView.GetCardView(card);
            dummys[i] = PrepareCardForAnimation(animationID, cardView, movePayload);
          }
          OptimizePileViews(new List<Pile> { movePayload.source, movePayload.destination });
        });
      AppendOneFrameDelay(s);
      // Played only here, after setup and the delay, because each internal tween was created
      // paused.
      s.AppendCallback(() => {
          foreach (Tween tween in internalTweens) {
            tween.Play();
          }
        })
        .AppendInterval(duration)
        .Pause();
      return s;
    }

    /// <summary>
    /// Returns null after finishing the payload in three cases. First, during a deck reset, a card
    /// from the draw pile that is not at destination index 0 only refreshes its UI. Second, during
    /// an undo deck reset, any flip from the draw pile is skipped. Third, the card is invalid.
    /// </summary>
    private Tween AnimateCardFlip(MovePayload movePayload, float duration) {
      var firstCardView = myBoardView.GetCardView(movePayload.cards[0]);
      var tweenID = "flip_card_" + movePayload.cards[0].ToString();

      if (deckDrawAnimationRunning && movePayload.source.type == Pile.Type.DeckDraw) {
        int cardIndex = movePayload.destination.GetCardIndex(movePayload.cards[0]);
        if (cardIndex != 0) {
          firstCardView.UpdateUI();
          CleanupMovePayloadAtAnimationFinish(movePayload, false);
          return null;
        }
      }

      if (undoDeckDrawAnimationRunning && movePayload.source.type == Pile.Type.DeckDraw) {
        CleanupMovePayloadAtAnimationFinish(movePayload, false);
        return null;
      }

      if (!movePayload.cards[0].IsValid) {
        CleanupMovePayloadAtAnimationFinish(movePayload, false);
        return null;
      }

      // 45/55 split of the flip. For 0.2 s the card turns edge-on in 0.09 s, swaps face and turns
      // back in 0.11 s.
      float halfDur = 0.45f * duration;
      // A y of -90 leaves the card edge-on, so the face swap in the middle of the flip is not
      // seen.
      Vector3 changedRotation = new Vector3(firstCardView.transform.rotation.x, -90f, firstCardView.transform.rotation.z);
      // Captured when the tween is built, so the face shown after the swap is the model face at
      // that moment.
      Card.Face currentFace = movePayload.cards[0].face;

      Sequence flipSequence = DOTween.Sequence();
      flipSequence
        .OnStart(() => {
          UpdateCardInAllAnimations(firstCardView, flipSequence, movePayload);
        })
        .AppendInterval(movePayload.animationStartDelay)
        .AppendCallback(() => {
          UpdateAnimatingCard(firstCardView, flipSequence, movePayload);
        });
      // Light cards skip the extra delays. Other cards wait flipAnimationDelay, plus the reveal
      // lift while a magic reveal runs, so the flip follows the lift.
      if (movePayload.cards[0].AsLightCard == null) {
        flipSequence.AppendInterval(flipAnimationDelay);
        if (revealMagicCardAnimation && revealMagicAnimationRunning) {
          flipSequence.AppendInterval(magicCardRevealDuration);
        }
      }
      flipSequence
        .Append(firstCardView.animationContainer.DOLocalRotate(changedRotation, halfDur).SetEase(Ease.Linear))
        .AppendCallback(() => {
          firstCardView.ForceUIFace(currentFace);
        })
        .Append(firstCardView.animationContainer.DOLocalRotate(Vector3.zero, duration - halfDur).SetEase(Ease.Linear))
        .OnComplete(() => {
          UpdateAnimatingCardsAtAnimationFinish(movePayload, flipSequence);
          CleanupMovePayloadAtAnimationFinish(movePayload, false);
        })
        .SetId(tweenID)
        .Pause();

      return flipSequence;
    }

    /// <summary>
    /// Blocks Undo, DeckDraw and Magic with this animator as owner as soon as the sequence is
    /// built, not when it starts playing. The completion handler unlocks the same three. After the
    /// start delay, every card but the first is placed at its destination position hidden. The
    /// first card is moved from an animation-layer dummy container and then added to the
    /// destination pile.
    /// </summary>
    private Tween AnimateDrawDeckReset(MovePayload movePayload, float duration) {
      deckDrawAnimationRunning = true;
      myBoard.managers.inputBlocker.DisableItem(InputBlocker.BlockedComponent.Undo, this);
      myBoard.managers.inputBlocker.DisableItem(InputBlocker.BlockedComponent.DeckDraw, this);
      myBoard.managers.inputBlocker.DisableItem(InputBlocker.BlockedComponent.Magic, this);

      var tweenID = "deck_reset_" + movePayload.cards[0].ToString();
      var destinationPile = myBoardView.GetPileView(movePayload.destination);
      var destinationPositions = myBoardView.pileViewHeightCalculator.GetCardPositions(destinationPile.myPile);
      var dest = myBoardView.GetDestinationRelativeToPreviousCard(movePayload, destinationPositions);
      var animationContainer = myBoardView.GetDummyContainerOnAnimationLayer(tweenID, movePayload);
      Card firstCard = movePayload.cards[0];
      var firstCardView = myBoardView.GetCardView(firstCard);

      Sequence flipSequence = DOTween.Sequence();
      flipSequence
        .OnStart(() => {
          UpdateCardInAllAnimations(movePayload, flipSequence);
        })
        .AppendInterval(movePayload.animationStartDelay)
        .AppendCallback(() => {
          UpdateAnimatingCards(movePayload, flipSequence);
          // Starts at 1 because the first card is the one that animates; the rest are placed
          // directly and hidden.
          for (int i = 1; i < movePayload.cards.Count; i++) {
            Card card = movePayload.cards[i];
            CardView cardView = myBoardView.GetCardView(movePayload.cards[i]);
            destinationPile.AddCard(cardView);
            cardView.transform.localPosition = destinationPositions[i];
            cardView.gameObject.SetActive(false);
          }
          firstCardView.transform.SetParent(animationContainer);
          firstCardView.transform.ResetLocalPositionZ();
        })
        .AppendInterval(flipAnimationDelay)
        .Append(firstCardView.transform.DoLocalMoveXY(dest, duration))
        .AppendCallback(() => {
          destinationPile.AddCard(firstCardView);
        })
        .OnComplete(() => {
          deckDrawAnimationRunning = false;
          myBoard.managers.inputBlocker.UnlockItem(InputBlocker.BlockedComponent.Undo, this);
          myBoard.managers.inputBlocker.UnlockItem(InputBlocker.BlockedComponent.DeckDraw, this);
          myBoard.managers.inputBlocker.UnlockItem(InputBlocker.BlockedComponent.Magic, this);
          UpdateAnimatingCardsAtAnimationFinish(movePayload, flipSequence);
          // Releases locked piles and removes the dummy container only after the flag and input
          // locks are cleared.
          CleanupMovePayloadAtAnimationFinish(movePayload, true);
          myBoardView.RemoveDummyContainer(animationContainer);
        })
        .SetId(tweenID)
        .Pause();

      return flipSequence;
    }

    private Tween AnimateCardsMoveAndGrowRegular(MovePayload movePayload, float duration) {
      var tweenID = "card_move_and_grow_" + movePayload.cards[0].ToString();
      if (movePayload.moveCardSource == MovePayload.Source.Undo) {
        tweenID = "undo_" + tweenID;
      }
      // "undo_" prefixes the id for undo-sourced moves so it differs from the forward move of the
      // same card.
      return AnimateCardsGeneric(tweenID, AnimateCardsMoveAndGrowRegular_InternalTween, movePayload, duration);
    }

    /// <summary>
    /// Scale goes up to growAnimationMaxSize over 45% of the duration and back to 1 over the rest.
    /// The slide to local zero is inserted at time 0 and spans the full duration. For 0.3 s: 0.135
    /// s up, 0.165 s down, slide 0.3 s. On completion the card's dummy is removed, the payload
    /// count drops and both piles are optimised.
    /// </summary>
    private Tween AnimateCardsMoveAndGrowRegular_InternalTween(CardView cv, int cardIndex, MovePayload movePayload, float duration, Transform[] dummys) {
      float halfDur = 0.45f * duration;
      Sequence internalS = DOTween.Sequence();
      internalS.id = "InternalTween_" + cv.myCard.ToString() + "_" + cardIndex;
      internalS
        .OnStart(() => {

        });
      var growInTween = cv.animationContainer.DOScale(growAnimationMaxSize, halfDur)
        .SetEase(Ease.Linear)
        .Pause();
      var growOutTween = cv.animationContainer.DOScale(1f, duration - halfDur)
        .SetEase(Ease.Linear)
        .Pause();

      internalS
        .Append(growInTween)
        .Append(growOutTween)
        .Insert(0f, cv.animationContainer.DoLocalMoveXY(Vector3.zero, duration))
        .AppendCallback(() => {
          PrepareCardAfterAnimation(movePayload.cards[cardIndex], movePayload);
        })
        .OnComplete(() => {
          RemoveAnimatingCard(cv, internalS);
          myBoardView.RemoveDummyContainer(dummys[cardIndex]);
          InternalTweenFinished(movePayload);
          OptimizePileViews(new List<Pile> { movePayload.source, movePayload.destination });
        })
        .Pause();

      return internalS;
    }

    private Tween AnimateCardsMoveRegular(MovePayload movePayload, float duration) {
      var tweenID = "card_move_" + movePayload.cards[0].ToString() + "_" + movePayload.source.type + "_" + movePayload.destination.type;
      if (movePayload.moveCardSource == MovePayload.Source.Undo) {
        tweenID = "undo_" + tweenID;
      }
      return AnimateCardsGeneric(tweenID, AnimateCardsMoveRegular_InternalTween, movePayload, duration);
    }

    /// <summary>
    /// The scale back to 1 runs alongside the slide, so a card left enlarged returns to normal size
    /// as it moves. The completion handler mirrors the grow variant but does not optimise piles
    /// itself.
    /// </summary>
    private Tween AnimateCardsMoveRegular_InternalTween(CardView cv, int cardIndex, MovePayload movePayload, float duration, Transform[] dummys) {
      Sequence internalS = DOTween.Sequence();
      internalS.id = "InternalTween_" + cv.ToString() + "_" + cardIndex;
      internalS
        .OnStart(() => {

        });

      internalS
        .Append(cv.animationContainer.DoLocalMoveXY(Vector3.zero, duration))
        .Insert(0f, cv.animationContainer.DOScale(1f, duration).SetEase(Ease.Linear))
        .AppendCallback(() => {
          PrepareCardAfterAnimation(movePayload.cards[cardIndex], movePayload);
        })
        .OnComplete(() => {
          RemoveAnimatingCard(cv, internalS);
          myBoardView.RemoveDummyContainer(dummys[cardIndex]);
          InternalTweenFinished(movePayload);
        })
        .Pause();

      return internalS;
    }

    /// <summary>
    /// Throws when the payload has no cards. Skips the shake, finishing the payload and returning
    /// null, for a face-down first card or a move out of a foundation when one-way foundations are
    /// on.
    /// </summary>
    private Tween AnimateWrongMove(MovePayload movePayload) {
      var tweenID = "wrong_move_" + movePayload.cards[0].ToString();
      if (movePayload.cards == null || movePayload.cards.Count == 0) {
        throw new UnityException("Trying to do a wrong animation on movePayload (type=" + movePayload.moveCardType.ToString() + ") without cards");
      }

      if ((movePayload.cards.Count > 0 && movePayload.cards[0].face == Card.Face.Down) || (myBoard.OneWayFoundationsEnabled() && movePayload.source.type == Pile.Type.Foundation)) {
        CleanupMovePayloadAtAnimationFinish(movePayload, false);
        return null;
      }
      var targetCard = myBoardView.GetCardView(movePayload.cards[0]);
      var distance = targetCard.animationRectTransform.rect.width * wrongAnimationDistancePercentage;

      Sequence wrongAnimation = DOTween.Sequence();
      wrongAnimation
        .OnStart(() => {
          UpdateCardInAllAnimations(targetCard, wrongAnimation, movePayload);
        })
        .AppendInterval(movePayload.animationStartDelay)
        .AppendCallback(() => {
          UpdateAnimatingCard(targetCard, wrongAnimation, movePayload);
        });

      for (int i = 0; i < wrongAnimationLoops; i++) {
        wrongAnimation
          .Append(targetCard.animationRectTransform.DOLocalMoveX(distance, wrongAnimationLoopDuration))
          .Append(targetCard.animationRectTransform.DOLocalMoveX(-distance, wrongAnimationLoopDuration));
      }

      // The final half-length step eases back to x = 0. OnComplete also snaps anchoredPosition to
      // zero, so no offset is left on the card.
      wrongAnimation
        .Append(targetCard.animationRectTransform.DOLocalMoveX(0, wrongAnimationLoopDuration / 2))
        .OnComplete(() => {
          targetCard.animationRectTransform.anchoredPosition = Vector2.zero;
          UpdateAnimatingCardsAtAnimationFinish(movePayload, wrongAnimation);
          CleanupMovePayloadAtAnimationFinish(movePayload, false);
        })
        .SetId(tweenID)
        .Pause();

      return wrongAnimation;
    }

    /// <summary>
    /// Animates the last card in the list (held in firstCard). The other cards are added to the
    /// destination at their positions with refreshed UI and hidden. The last card turns edge-on,
    /// shows face up and turns back while a world-space DOMove runs in parallel. Sets the undo flag
    /// and blocks Undo, DeckDraw and Magic until completion.
    /// </summary>
    private Tween AnimateUndoDrawDeckReset(MovePayload movePayload, float duration) {
      var tweenID = "undo_deck_reset_" + movePayload.cards[0].ToString();
      undoDeckDrawAnimationRunning = true;
      myBoard.managers.inputBlocker.DisableItem(InputBlocker.BlockedComponent.Undo, this);
      myBoard.managers.inputBlocker.DisableItem(InputBlocker.BlockedComponent.DeckDraw, this);
      myBoard.managers.inputBlocker.DisableItem(InputBlocker.BlockedComponent.Magic, this);

      var destinationPile = myBoardView.GetPileView(movePayload.destination);
      var sourcePile = myBoardView.GetPileView(movePayload.source);
      var destinationPositions = myBoardView.pileViewHeightCalculator.GetCardPositions(destinationPile.myPile);
      var dest = myBoardView.GetDestination(movePayload, destinationPositions);
      var animationContainer = myBoardView.GetDummyContainerOnAnimationLayer(tweenID, movePayload);

      Card firstCard = movePayload.cards[movePayload.cards.Count - 1];
      var firstCardView = myBoardView.GetCardView(firstCard);
      float halfDur = 0.45f * duration;
      Vector3 changedRotation = new Vector3(firstCardView.transform.rotation.x, -90f, firstCardView.transform.rotation.z);

      var moveSequence = DOTween.Sequence();
      moveSequence
        .OnStart(() => {
          UpdateCardInAllAnimations(movePayload, moveSequence);
        })
        .AppendInterval(movePayload.animationStartDelay)
        .AppendCallback(() => {
          // The source pile is emptied by the move, so its background is shown.
          sourcePile.SetBackgroundActive(true);
          if (!firstCardView.gameObject.activeSelf) {
            firstCardView.gameObject.SetActive(true);
          }
          UpdateAnimatingCards(movePayload, moveSequence);
          for (int i = 0; i < movePayload.cards.Count - 1; i++) {
            Card card = movePayload.cards[i];
            CardView cardView = myBoardView.GetCardView(movePayload.cards[i]);
            destinationPile.AddCard(cardView);
            cardView.UpdateUI();
            cardView.transform.localPosition = destinationPositions[i];
            cardView.gameObject.SetActive(false);
          }
          firstCardView.transform.SetParent(animationContainer);
          firstCardView.transform.ResetLocalPositionZ();
        })
        .AppendInterval(flipAnimationDelay)
        .Append(firstCardView.transform.DOLocalRotate(changedRotation, halfDur).SetEase(Ease.Linear))
        .AppendCallback(() => {
          firstCardView.ForceUIFace(Card.Face.Up);
        })
        .Append(firstCardView.transform.DOLocalRotate(Vector3.zero, duration - halfDur).SetEase(Ease.Linear))
        .Insert(movePayload.animationStartDelay + flipAnimationDelay, firstCardView.transform.DOMove(dest, duration).SetEase(Ease.Linear))
        .AppendCallback(() => {
          destinationPile.AddCard(firstCardView);
        })
        .OnComplete(() => {
          undoDeckDrawAnimationRunning = false;
          myBoard.managers.inputBlocker.UnlockItem(InputBlocker.BlockedComponent.Undo, this);
          myBoard.managers.inputBlocker.UnlockItem(InputBlocker.BlockedComponent.DeckDraw, this);
          myBoard.managers.inputBlocker.UnlockItem(InputBlocker.BlockedComponent.Magic, this);
          UpdateAnimatingCardsAtAnimationFinish(movePayload, moveSequence);
          CleanupMovePayloadAtAnimationFinish(movePayload, true);
          myBoardView.RemoveDummyContainer(animationContainer);
          OptimizePileViews(new List<Pile> { movePayload.source, movePayload.destination });
        })
        .SetId(tweenID)
        .Pause();

      return moveSequence;
    }

    /// <summary>
    /// Handles only the first card. Its face object goes into an animation-layer dummy, the card
    /// and its container are hidden, and the light animator is handed the dummy. Both piles are
    /// then re-arranged and optimised. No internal counter is used: the payload is finished when
    /// this sequence completes, after start delay + 0.1 + duration.
    /// </summary>
    private Tween AnimateLightCardMoveAndGrow(MovePayload movePayload, float duration) {
      if (!movePayload.cards[0].IsValid) {
        CleanupMovePayloadAtAnimationFinish(movePayload, false);
        return null;
      }

      var animationID = "light_card_move_and_grow_" + movePayload.cards[0].ToString();
      Transform[] dummys = new Transform[movePayload.cards.Count];
      Sequence s = DOTween.Sequence()
        .SetId(animationID)
        .AppendInterval(movePayload.animationStartDelay)
        .AppendCallback(() => {
          var i = 0;
          Card card = movePayload.cards[i];
          CardView cardView = myBoardView.GetCardView(movePayload.cards[i]);
          var lightCardFaceTransform = cardView.AsLightCardView.GetCardFaceGO();
          var dummy = myBoardView.GetDummyContainerOnAnimationLayer(animationID, cardView.transform, false);
          lightCardFaceTransform.transform.SetParent(dummy);
          dummys[i] = dummy;
          cardView.animationContainer.gameObject.SetActive(false);
          cardView.gameObject.SetActive(false);
          lightAnimator.AnimateLightCard(cardView.AsLightCardView, dummy);
          myBoardView.RemoveDummyContainer(dummys[i]);
          ArrangePileUsingBoardState(movePayload.source, movePayload, false);
          ArrangePileUsingBoardState(movePayload.destination, movePayload, false);
          OptimizePileViews(new List<Pile> { movePayload.source, movePayload.destination });
        });
      AppendOneFrameDelay(s);
      s.AppendInterval(duration)
        .OnComplete(() => {
          CleanupMovePayloadAtAnimationFinish(movePayload, true);
        })
        .Pause();
      return s;
    }

    private Tween AnimateMagicRevealAndMove(MovePayload movePayload) {
      // Outer duration is lift + pause + slide. For example, lift 0.3 + pause 0.2 + slide 0.25 =
      // 0.75 s.
      var tweenDuration = magicCardRevealDuration + magicCardRevealDelayBeforeMove + GetCardAnimationDuration(movePayload);
      var tweenID = "card_reveal_" + movePayload.cards[0].ToString() + "_" + movePayload.source.type + "_" + movePayload.destination.type;
      return AnimateCardsGeneric(tweenID, AnimateMagicRevealAndMove_InternalTween, movePayload, tweenDuration);
    }

    /// <summary>
    /// The card's animation container rises by its own height (a relative move), waits
    /// magicCardRevealDelayBeforeMove, then slides to local zero in the regular card duration.
    /// Completion clears the reveal flag after counting the tween finished.
    /// </summary>
    private Tween AnimateMagicRevealAndMove_InternalTween(CardView cv, int cardIndex, MovePayload movePayload, float duration, Transform[] dummys) {
      float cardAnimDur = GetCardAnimationDuration(movePayload);
      float spriteHeight = cv.GetComponent<RectTransform>().sizeDelta.y;
      Sequence internalS = DOTween.Sequence();
      internalS.id = "InternalTween_" + cv.ToString() + "_" + cardIndex;

      internalS
            .Append(cv.animationContainer.DOLocalMoveY(spriteHeight, magicCardRevealDuration).SetEase(Ease.Linear).SetRelative(true))
            .AppendInterval(magicCardRevealDelayBeforeMove)
            .Append(cv.animationContainer.DoLocalMoveXY(Vector3.zero, cardAnimDur));

      internalS.AppendCallback(() => {
        PrepareCardAfterAnimation(movePayload.cards[cardIndex], movePayload);
      })
      .OnComplete(() => {
        RemoveAnimatingCard(cv, internalS);
        myBoardView.RemoveDummyContainer(dummys[cardIndex]);
        InternalTweenFinished(movePayload);
        revealMagicAnimationRunning = false;
      })
      .Pause();
      return internalS;
    }

    private Tween AnimateMagicRevealAndMoveAndGrow(MovePayload movePayload) {
      var tweenDuration = magicCardRevealDuration + magicCardRevealDelayBeforeMove + GetCardAnimationDuration(movePayload);
      var tweenID = "card_reveal_" + movePayload.cards[0].ToString() + "_" + movePayload.source.type + "_" + movePayload.destination.type;
      return AnimateCardsGeneric(tweenID, AnimateMagicRevealAndMoveAndGrow_InternalTween, movePayload, tweenDuration);
    }

    /// <summary>
    /// Same lift, pause and slide as the non-foundation reveal. Here the reveal flag is cleared
    /// before the payload count is lowered, so it is already false if that triggers cleanup.
    /// </summary>
    private Tween AnimateMagicRevealAndMoveAndGrow_InternalTween(CardView cv, int cardIndex, MovePayload movePayload, float duration, Transform[] dummys) {
      float cardAnimDur = GetCardAnimationDuration(movePayload);
      float spriteHeight = cv.GetComponent<RectTransform>().sizeDelta.y;
      Sequence internalS = DOTween.Sequence();
      internalS.id = "InternalTween_" + cv.ToString() + "_" + cardIndex;

      internalS.Append(cv.animationContainer.DOLocalMoveY(spriteHeight, magicCardRevealDuration).SetEase(Ease.Linear).SetRelative(true))
          .AppendInterval(magicCardRevealDelayBeforeMove)
          .Append(cv.animationContainer.DoLocalMoveXY(Vector3.zero, cardAnimDur));

      internalS.AppendCallback(() => {
        PrepareCardAfterAnimation(movePayload.cards[cardIndex], movePayload);
      })
      .OnComplete(() => {
        revealMagicAnimationRunning = false;
        RemoveAnimatingCard(cv, internalS);
        myBoardView.RemoveDummyContainer(dummys[cardIndex]);
        InternalTweenFinished(movePayload);
      })
      .Pause();

      return internalS;
    }
    #endregion

    #region Internal tween finished handling
    /// <summary>
    /// Called once per card from the generic sequence's OnStart. A payload whose entry already
    /// exists, even at zero, just counts up again.
    /// </summary>
    private void AddInternalTween(MovePayload movePayload) {
      if (runningInternalAnimations.ContainsKey(movePayload)) {
        runningInternalAnimations[movePayload]++;
      }
      else {
        runningInternalAnimations.Add(movePayload, 1);
      }
    }

    /// <summary>
    /// When the count reaches zero, unlocks DeckDraw if it was locked for this payload, then
    /// finishes it with its piles released and optimises both piles. Throws if the payload was
    /// never counted.
    /// </summary>
    private void InternalTweenFinished(MovePayload movePayload) {
      if (runningInternalAnimations.ContainsKey(movePayload)) {
        runningInternalAnimations[movePayload]--;
        if (runningInternalAnimations[movePayload] == 0) {
          if (CheckIfShouldLockDeckReset(movePayload)) {
            myBoard.managers.inputBlocker.UnlockItem(InputBlocker.BlockedComponent.DeckDraw, movePayload);
          }
          CleanupMovePayloadAtAnimationFinish(movePayload, true);
          OptimizePileViews(new List<Pile> { movePayload.source, movePayload.destination });
        }
      }
      else {
        throw new UnityException("Finished internal tween but not present in running animations! " + movePayload.ToString());
      }
    }
    #endregion

    #region Util
    private void AppendOneFrameDelay(Sequence s) {
      s.AppendInterval(oneFrameDelay);
    }

    /// <summary>
    /// Does nothing unless the payload is a DragEnd. A matching DragStart is finished with its
    /// piles released and removed from the list. Without a match, nothing is released.
    /// </summary>
    private void ReleaseDragStartAnimation(MovePayload dragEndPayload) {
      if (dragEndPayload.moveCardType != MovePayload.Type.DragEnd) {
        return;
      }
      MovePayload dragStartPayload = GetDragStartPayloadForDragEndPayload(dragEndPayload);
      if (dragStartPayload != null) {
        CleanupMovePayloadAtAnimationFinish(dragStartPayload, true);
        currentDraggingPayloads.Remove(dragStartPayload);
      }
    }

    /// <summary>
    /// Matches by reference on the first card and returns the first match in list order, or null.
    /// </summary>
    private MovePayload GetDragStartPayloadForDragEndPayload(MovePayload dragEndPayload) {
      foreach (var payload in currentDraggingPayloads) {
        if (payload.cards[0] == dragEndPayload.cards[0]) {
          return payload;
        }
      }
      return null;
    }

    public void CancelHintAnimation() {
      hintAnimator.CancelHintAnimation();
    }

    /// <summary>
    /// Clears the internal tween counts after the base release.
    /// </summary>
    protected override void CustomRelease() {
      base.CustomRelease();
      runningInternalAnimations.Clear();
    }

    /// <summary>
    /// Row i of GetFadeAnimationOrder starts fading at i*offset, each row taking half of
    /// allCardFadeInDuration. With 0.75 s and 8 rows: 0.375 s each, offset 0.375/8 ≈ 0.047 s. Empty
    /// rows do not advance the offset. The finish callback is appended after all inserts, so it
    /// fires once the last fade ends.
    /// </summary>
    public override void FadeInAllCards(System.Action startCallback, System.Action finishCallback) {
      float startOffset = 0f;
      Sequence fadeInAllCardsSeq = DOTween.Sequence();
      fadeInAllCardsSeq.SetDelay(allCardFadeInDelay)
        .AppendCallback(() => {
          startCallback?.Invoke();
        });
      List<List<CardView>> cardListSortedForAnim = GetFadeAnimationOrder();
      float animDuration = allCardFadeInDuration / 2f;
      // The row list always holds at least the foundation/deck row, so this never divides by zero.
      float animationOffset = (allCardFadeInDuration - animDuration) / cardListSortedForAnim.Count;
      for (int i = 0; i < cardListSortedForAnim.Count; i++) {
        var cardList = cardListSortedForAnim[i];
        if (cardList != null && cardList.Count > 0) {
          foreach (var cardView in cardList) {
            fadeInAllCardsSeq.Insert(startOffset, FadeIn(cardView, animDuration));
          }
          startOffset += animationOffset;
        }
      }
      fadeInAllCardsSeq.AppendCallback(() => {
        finishCallback?.Invoke();
      }).Play();
    }

    /// <summary>
    /// Shows the backgrounds of the discard, draw, tableau and foundation piles, skipping any pile
    /// or view that is null.
    /// </summary>
    public virtual void EnablePilesBackground() {
      var discardPile = myBoard.boardController.boardState.GetDiscardPile();
      if (discardPile != null) {
        var discardPileView = myBoard.boardController.myBoardView.GetPileView(discardPile);
        if (discardPileView != null) discardPileView.SetBackgroundActive(true);
      }

      var drawPile = myBoard.boardController.boardState.GetDrawPile();
      if (drawPile != null) {
        var drawPileView = myBoard.boardController.myBoardView.GetPileView(drawPile);
        if (drawPileView != null) drawPileView.SetBackgroundActive(true);
      }

      foreach (var tableauPile in myBoard.boardController.boardState.GetTableauPiles()) {
        var pileView = myBoard.boardController.myBoardView.GetPileView(tableauPile);
        if (pileView != null) pileView.SetBackgroundActive(true);
      }

      foreach (var foundation in myBoard.boardController.boardState.GetFoundations()) {
        var foundationView = myBoard.boardController.myBoardView.GetPileView(foundation);
        if (foundationView != null) foundationView.SetBackgroundActive(true);
      }
    }

    /// <summary>
    /// Same timing as the fade in, but rows run in reverse: the deepest tableau row fades first and
    /// the foundation/deck row last. Pile backgrounds are enabled before fading so they stay
    /// visible as cards disappear.
    /// </summary>
    public override void FadeOutAllCards(System.Action callback) {
      this.EnablePilesBackground();
      float startOffset = 0f;
      Sequence fadeOutAllCardsSeq = DOTween.Sequence();
      List<List<CardView>> cardListSortedForAnim = GetFadeAnimationOrder();
      float animDuration = allCardFadeOutDuration / 2;
      float animationOffset = (allCardFadeOutDuration - animDuration) / cardListSortedForAnim.Count;
      for (int i = cardListSortedForAnim.Count - 1; i >= 0; i--) {
        var cardList = cardListSortedForAnim[i];
        if (cardList != null && cardList.Count > 0) {
          foreach (var cardView in cardList) {
            fadeOutAllCardsSeq.Insert(startOffset, FadeOut(cardView, animDuration));
          }
          startOffset += animationOffset;
        }
      }
      fadeOutAllCardsSeq.AppendCallback(() => {
        if (callback != null) {
          callback();
        }
      }).Play();
    }

    #endregion

    #region Fade animations

    /// <summary>
    /// Row 0 holds the active views of valid cards in the foundations, discard pile and draw pile.
    /// Row k (k ≥ 1) holds the k-th valid card of every tableau, not filtered by activeSelf.
    /// Example: tableaus holding 1, 2 and 3 valid cards give rows [deck/foundations], [3 first
    /// cards], [2 second cards], [1 third card]. Invalid cards are skipped and do not advance the
    /// index.
    /// </summary>
    protected override List<List<CardView>> GetFadeAnimationOrder() {
      List<List<CardView>> cardListSortedForAnim = new List<List<CardView>>();
      List<CardView> cardList = new List<CardView>();
      foreach (var foundation in myBoard.boardController.boardState.GetFoundations()) {
        for (int i = 0; i < foundation.cards.Count; i++) {
          var card = foundation.cards[i];
          if (card != null && card.IsValid) {
            var cardView = myBoardView.GetCardView(card);
            if (cardView.gameObject.activeSelf) {
              cardList.Add(cardView);
            }
          }
        }
      }
      {
        var discardPile = myBoard.boardController.boardState.GetDiscardPile();
        for (int i = 0; i < discardPile.cards.Count; i++) {
          var card = discardPile.cards[i];
          if (card != null && card.IsValid) {
            var cardView = myBoardView.GetCardView(card);
            if (cardView.gameObject.activeSelf) {
              cardList.Add(cardView);
            }
          }
        }
      }
      {
        var drawPile = myBoard.boardController.boardState.GetDrawPile();
        for (int i = 0; i < drawPile.cards.Count; i++) {
          var card = drawPile.cards[i];
          if (card != null && card.IsValid) {
            var cardView = myBoardView.GetCardView(card);
            if (cardView.gameObject.activeSelf) {
              cardList.Add(cardView);
            }
          }
        }
      }
      cardListSortedForAnim.Add(cardList);
      List<Pile> tableaus = myBoard.boardController.boardState.GetTableauPiles();
      foreach (var tableau in tableaus) {
        int cardIndex = 0;
        foreach (var card in tableau.cards) {
          if (card.IsValid) {
            // A new row is added when the card is one deeper than any tableau seen so far.
            // Otherwise the card joins the existing row at that depth.
            if (cardIndex + 1 > cardListSortedForAnim.Count) {
              throw new UnityException("Cannot do start board fade in animation. Indices are messed up!");
            }
            else if (cardIndex + 1 == cardListSortedForAnim.Count) {
              cardList = new List<CardView>();
              cardList.Add(myBoardView.GetCardView(card));
              cardListSortedForAnim.Add(cardList);
            }
            else {
              cardListSortedForAnim[cardIndex + 1].Add(myBoardView.GetCardView(card));
            }
            cardIndex++;
          }
        }
      }
      return cardListSortedForAnim;
    }

    #endregion
  }
}
