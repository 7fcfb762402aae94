/*
 * Plays the on-board hint animation. A board-bus request picks what to animate by hint type,
 * shakes it (scaling and rocking) and, for card moves, then slides a cloned card to the
 * destination pile. The request handler builds finish and start callbacks that capture locals, and
 * the per-type methods fill those locals by ref. Source and destination highlights stay in fields
 * across requests. StopAnimation is the shared cleanup path for touch, deck-reset, pause, stop and
 * auto-hint-off events.
 */
using UnityEngine;
using DG.Tweening;
using System;
using Jalbelio.Events;
using AlraVex;
using Jalbelio.SplitTests;

public class HintAnimator : Jalbelio.Base.LanmeLia
{
    public delegate void AtFinish(bool success);
    public delegate void AtStart();

    protected SolitaireBoardKlondikeVM boardViewModel;
	protected IEventBus solitaireBoardBus;
    /// <summary>
    /// True from the start of a shake until the rotate-only completion or onHintAnimationFinished
    /// clears it. While true, new requests are dropped and InterruptAnimation calls StopAnimation.
    /// </summary>
    private bool animating;

    public bool magicHintEnabled = true;
    public float minScaleMagicAnimation = 0.9f;
    private GameObject currentlyAnimatedGO;

    /// <summary>
    /// Source and destination of the current hint are kept after the animation ends, so the next
    /// request can dehighlight them and StopAnimation can clear them.
    /// </summary>
    private GameObject clonedCard;
    private CardViewModel sourceCard;
    private CardPileViewModel sourcePile;
    private CardViewModel destinationCard;
    private CardPileViewModel destinationPile;

    /// <summary>
    /// Reserved once in Init and reused to carry every cloned-card slide.
    /// </summary>
    protected MovingPileModel reservedMovingPile;
    protected CardPileViewModel reservedMovingPileView;

    protected Sequence runningRotateAnim;
    protected Tweener runningMoveAnim;
    /// <summary>
    /// Scale of the shaken object, captured when a shake starts and restored in its completion.
    /// </summary>
    protected Vector3 oldScale;

    public GameObject deckReset;
    public GameObject buttonMagic;

    private AtFinish atFinishCallback;
    private AtStart atStartCallback;

	void Start()
	{
		base.Start();
	}

    /// <summary>
    /// Must run before any request arrives. It caches the board bus, subscribes to board and global
    /// events and reserves a moving pile, throwing when the board has none free.
    /// </summary>
    public virtual void Init(SolitaireBoardKlondikeVM boardViewModel, GameObject deckReset, GameObject buttonMagic)
	{
        this.deckReset = deckReset;
        this.buttonMagic = buttonMagic;

        this.boardViewModel = boardViewModel;
        solitaireBoardBus = boardViewModel.getModel().myBus;
        solitaireBoardBus.AddListener<BoardChannel.HintAnimationRequestEvent>(this, AtHintAnimationRequest);
        solitaireBoardBus.AddListener<BoardChannel.MovingPileAnimateTo>(this, AtMovingPileAnimateTo);

        solitaireBoardBus.AddListener<BoardChannel.TouchCard>(this, AtTouchCard);
        solitaireBoardBus.AddListener<BoardChannel.DeckReset>(this, AtDeckReset);
        EventBus.Instance.AddListener<GameChannel.PauseGame>(this, AtPauseGame);
        EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
        EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtStopGame);
        EventBus.Instance.AddListener<UserProfileSettingsChannel.AutoHint>(this, AtAutoHintOptionChanged);

        reservedMovingPile = boardViewModel.getModel().GetFirstFreeMovingPile(true);
        if (reservedMovingPile == null)
        {
            throw new UnityException("Hint cannot GetFirstFreeMovingPile. I Want My Own Pile!!");
        }
        reservedMovingPile.SetReserved("hint");
        // This view is what DoHintMoveAnimation positions and tweens.
        reservedMovingPileView = boardViewModel.pileModelToViewModel[reservedMovingPile];
	}


    /// <summary>
    /// Calls StopAnimation only while animating, so highlights left after a finished hint survive
    /// touches, deck resets and pauses.
    /// </summary>
    void InterruptAnimation()
    {
        if (animating)
        {
            StopAnimation();
        }
    }

    public void AtTouchCard(BoardChannel.TouchCard e)
    {
        InterruptAnimation();
    }

    public void AtMovingPileAnimateTo(BoardChannel.MovingPileAnimateTo e)
    {
        InterruptAnimation();
    }

    public void AtDeckReset(BoardChannel.DeckReset e)
    {
        InterruptAnimation();
    }

    protected void AtAutoHintOptionChanged(UserProfileSettingsChannel.AutoHint e)
    {
    	// Turning auto hint off stops unconditionally, which also clears highlights left behind by
    	// a finished hint.
    	if (!e.value)
    	{
    		StopAnimation();
    	}
    }

    public void AtHintAnimationRequest(BoardChannel.HintAnimationRequestEvent animationRequest)
    {
        // Requests are dropped, not queued, while this hint or any board animation is running.
        if (animating || boardViewModel.getModel().IsBoardBusyWithAnimation())
        {
            Logger.Info("animation in progress, ignore request ");
            return;
        }

        if (animationRequest.shouldBeTracked)
        {
            solitaireBoardBus.Publish(new BoardChannel.HintActionEventValid());
        }

        // These locals are captured by the two callbacks below and filled in by ref by the
        // per-type methods, so the callbacks see the object actually animated and where it came
        // from.
        GameObject animatedGO = null;
		GameObject originalParent = null;
		Vector3 originalLocalPosition = Vector3.zero;
		HintPowerUp.HintType hintType = animationRequest.hint.GetHintType();
        // A false result comes from the rotate-only path, where the deck-reset or magic object was
        // lifted into the animation layer; it goes back to its original parent, local position and
        // first-sibling slot. A true result comes from the card slide, which never reparents the
        // card. The finish event is published in both cases.
        atFinishCallback = delegate(bool result)
        {
            if (!result && animatedGO != null && originalParent != null)
            {
   				GameObjectHelper.SetParentKeepScale(animatedGO, originalParent);
				animatedGO.transform.localPosition = originalLocalPosition;
				animatedGO.transform.SetAsFirstSibling();
            }
			solitaireBoardBus.Publish(new BoardChannel.HintAnimationFinish(hintType, animatedGO)); 
        };

        // Invoked by DoHintRotateAndTranslateAnimation, after the per-type method has already set
        // animatedGO.
        atStartCallback = delegate()
        {
            if (animatedGO != null)
            {
                solitaireBoardBus.Publish(new BoardChannel.HintAnimationStart(hintType, animatedGO));
            }
        };

        // CardMove and DrawCard share the shake-then-slide path; a hint type without a case
        // animates nothing.
        switch (hintType)
        {
            case HintPowerUp.HintType.CardMove:
            case HintPowerUp.HintType.DrawCard:
				AnimateMoveDrawCard(animationRequest, ref animatedGO);
                break;
            case HintPowerUp.HintType.ResetDeck:
                AnimateResetDeck(animationRequest, ref animatedGO, ref originalParent, ref originalLocalPosition);
                break;
            case HintPowerUp.HintType.Magic:
                AnimateMagicButton(ref animatedGO, ref originalParent, ref originalLocalPosition);
                break;
        }
    }

    /// <summary>
    /// Resolves the hinted card's view and highlights it, swapping out the old highlights when the
    /// card changes. It records the destination pile and its top card, then shakes the card's
    /// container and slides a clone to the destination.
    /// </summary>
    protected virtual void AnimateMoveDrawCard(BoardChannel.HintAnimationRequestEvent animationRequest, ref GameObject animatedGO)
    {
		Card srcCardModel = animationRequest.hint.GetCard();
		if (srcCardModel == null)
        {
            throw new UnityException("Animation request returned hint.GetCard");
        }
        // The three throws distinguish an emptied board, a card from another board and any other
        // missing mapping.
        if (!boardViewModel.cardModelToViewModel.ContainsKey(srcCardModel))
        {
        	if (boardViewModel.cardModelToViewModel.Count == 0)
        	{
	            throw new UnityException("Animation request - cardModelToViewModel is empty (maybe the game has ended)");
	        }
        	if (!boardViewModel.getModel().isMyCard(srcCardModel))
            {
                throw new UnityException("Animation request - try to animate a card from another board.");
            }
		    throw new UnityException("Animation request - boardViewModel.cardModelToViewModel does not contain Card");
        }

        CardViewModel isCardView = boardViewModel.cardModelToViewModel[srcCardModel];

        // Old highlights are cleared only when a different card is hinted; repeating the same hint
        // keeps them. When dehighlighting, the destination's top card takes priority over the
        // pile.
        if(isCardView != sourceCard)
        {
            if (sourceCard)
                solitaireBoardBus.Publish(new BoardChannel.RequestCardDehighlight(sourceCard));
            if (destinationCard)
                solitaireBoardBus.Publish(new BoardChannel.RequestCardDehighlight(destinationCard));
            else if (destinationPile)
                solitaireBoardBus.Publish(new BoardChannel.RequestPileDehighlight(destinationPile));
        }
        sourceCard = isCardView;
        solitaireBoardBus.Publish(new BoardChannel.RequestCardHighlight(sourceCard));

        destinationPile = boardViewModel.pileModelToViewModel[animationRequest.hint.GetDestination()];
        // An empty destination leaves destinationCard null, so the pile itself is highlighted when
        // the slide ends.
        destinationCard = destinationPile.GetCardViewCount() > 0 ? destinationPile.GetLastCardView() : null;

        animatedGO = sourceCard.gameObject;
        DoHintRotateAndTranslateAnimation(sourceCard.gameObject, sourceCard.container, destinationPile, atFinishCallback,
        atStartCallback);
    }

    /// <summary>
    /// Lifts the deck-reset object into the animation layer for the shake. No destination pile is
    /// passed, so the finish callback gets false and puts the object back.
    /// </summary>
    protected virtual void AnimateResetDeck(BoardChannel.HintAnimationRequestEvent animationRequest, ref GameObject animatedGO, ref GameObject originalParent, ref Vector3 originalLocalPosition)
    {
        animatedGO = deckReset;

        originalParent = animatedGO.transform.parent.gameObject;
        originalLocalPosition = animatedGO.transform.localPosition;
        GameObjectHelper.SetParentKeepScale(animatedGO, boardViewModel.animationLayer);

        CardPileViewModel isPile = boardViewModel.pileModelToViewModel[animationRequest.hint.GetSource()];

        // Highlights change only when the source pile differs from the previous one.
        if (isPile != sourcePile)
        {
            if (sourcePile)
                solitaireBoardBus.Publish(new BoardChannel.RequestPileDehighlight(sourcePile));
            if (destinationCard)
                solitaireBoardBus.Publish(new BoardChannel.RequestCardDehighlight(destinationCard));
            else if (destinationPile)
                solitaireBoardBus.Publish(new BoardChannel.RequestPileDehighlight(destinationPile));
        }
        sourcePile = isPile;
        solitaireBoardBus.Publish(new BoardChannel.RequestPileHighlight(sourcePile));

        DoHintRotateAndTranslateAnimation(animatedGO, animatedGO, null, atFinishCallback, atStartCallback);
    }

    protected virtual void AnimateMagicButton(ref GameObject animatedGO, ref GameObject originalParent, ref Vector3 originalLocalPosition)
    {
        // With magic hints disabled, nothing animates and neither a start nor a finish event is
        // published.
        if (!magicHintEnabled)
        {
            return;
        }

        animatedGO = buttonMagic;

        originalParent = animatedGO.transform.parent.gameObject;
        originalLocalPosition = animatedGO.transform.localPosition;
        GameObjectHelper.SetParentKeepScale(animatedGO, boardViewModel.animationLayer);

        DoHintRotateAndTranslateAnimation(animatedGO, animatedGO, null, atFinishCallback, atStartCallback, minScaleMagicAnimation);
    }

    /// <summary>
    /// Shakes shakeObject, then either slides a clone of animatedObject to toPile or, with no pile,
    /// finishes with false. Both arguments are the same object except in the card case, where the
    /// card's container is shaken. animating is set and the start callback runs before the tween is
    /// built.
    /// </summary>
    void DoHintRotateAndTranslateAnimation(GameObject animatedObject, GameObject shakeObject,
        CardPileViewModel toPile, AtFinish finishCallback, AtStart startCallback,
        float scaleMin = 0.9f)
    {
        animating = true;
        currentlyAnimatedGO = animatedObject;
        startCallback();

        // Timeline: scale to scaleMin while rotating to +3 degrees (0.2s), then scale to 1.1 while
        // rotating to -3 (0.08s), then three -3/+3 rocks (6 x 0.08 = 0.48s), then scale to 1.0
        // (0.1s) and rotate (0.1s), 0.96s in total.
        runningRotateAnim = DOTween.Sequence();
        Vector3 rightRot = new Vector3(0, 0, 3);
        Vector3 leftRot = new Vector3(0, 0, -3);
        oldScale = shakeObject.transform.localScale;

        runningRotateAnim.Append(shakeObject.transform.DOScale(scaleMin, 0.2f));
        runningRotateAnim.Insert(0, shakeObject.transform.DOLocalRotate(rightRot, 0.2f));

        runningRotateAnim.Append(shakeObject.transform.DOScale(1.1f, 0.08f));
        runningRotateAnim.Insert(0.2f, shakeObject.transform.DOLocalRotate(leftRot, 0.08f));
        for (int i = 0; i < 3; i++)
        {
            runningRotateAnim.Append(shakeObject.transform.DOLocalRotate(leftRot, 0.08f));
            runningRotateAnim.Append(shakeObject.transform.DOLocalRotate(rightRot, 0.08f));
        }

        runningRotateAnim.Append(shakeObject.transform.DOScale(1.0f, 0.1f));
        runningRotateAnim.Append(shakeObject.transform.DOLocalRotate(Vector3.one, 0.1f));

        // The transform is reset to identity rotation and the captured scale before the slide
        // starts or the finish callback runs.
        runningRotateAnim.OnComplete(delegate
        {
            shakeObject.transform.localRotation = Quaternion.identity;
            shakeObject.transform.localScale = oldScale;
            currentlyAnimatedGO = null;
            runningRotateAnim = null;
        	if (toPile != null)
            {
            	DoHintMoveAnimation(animatedObject, toPile, finishCallback);
            }
            else
            {
                // animating is cleared only after the callback, so the finish handlers still see
                // the hint as running.
                finishCallback(false);
                animating = false;
            }
        });

        runningRotateAnim.Play();
    }

    /// <summary>
    /// Places the reserved moving pile at the card's world position and parents a pooled card
    /// prefab to it. The clone gets a fresh model copying suit, value and face-up state, is
    /// unhighlighted and non-interactive, and travels while the original card stays put.
    /// </summary>
    void DoHintMoveAnimation(GameObject card, CardPileViewModel toPile,
       AtFinish callback = null)
    {
        reservedMovingPileView.transform.position = card.transform.position;

        clonedCard = PoolManager.SpawnObject(Jalbelio.TelvoZo.ResourceLoader.LoadPrefab("Card", "Card", null));
        clonedCard.transform.SetParent(reservedMovingPileView.transform);
        GameObjectHelper.ResetLocalPositionScaleRotation(clonedCard, false);

        CardViewModel visualCard = clonedCard.GetComponent<CardViewModel>();
        Card cardModelSource = card.GetComponent<CardViewModel>().GetCard();
        Card cardModelClone = new Card(cardModelSource.Suit, cardModelSource.Value);
        if (cardModelSource.IsFaceUp())
        {
            cardModelClone.TurnFaceUp(false);
        }

        visualCard.AttachModel(cardModelClone);
        visualCard.GetCard().SetHighlight(CardHighlight.NOT_HIGHLIGHTED);
        visualCard.SetInteractibility(false);

        // An empty destination targets the pile origin, otherwise its next visible card slot. The
        // point is converted into the moving pile's local space, and SetRelative adds it to the
        // current local position, so the pile moves by that offset over 1.5s.
        Vector3 toPos = reservedMovingPileView.transform.InverseTransformPoint(toPile.GetLastCardView() == null ?
            toPile.gameObject.transform.position : toPile.GetNextVisibleCardPosition(1));
        runningMoveAnim = reservedMovingPileView.transform.DOLocalMove(toPos, 1.5f).SetRelative().SetEase(Ease.OutCubic).OnComplete(delegate
        {
            onHintAnimationFinished();
            if (callback != null)
            {
                callback(true);
            }
        });

        runningMoveAnim.Play();
		// The clone's child animations named hint_fade_out start together with the slide.
		AnimationHelper.StartAllAnimationsInChildren(clonedCard.gameObject, "hint_fade_out");
    }

    /// <summary>
    /// Runs when the slide completes, before the finish callback receives true. It returns the
    /// clone to the pool (logging an error if there is none), clears the running state, then
    /// highlights the destination's top card if present, otherwise the pile.
    /// </summary>
    public void onHintAnimationFinished() 
    {
        if (clonedCard == null)
        {
            Debug.LogError("onHintAnimationFinished clonedCard is null, cannot release it");
        }
        else
        {
            clonedCard.GetComponent<CardViewModel>().SetInteractibility(true);
            PoolManager.ReleaseObject(clonedCard);
        }
        animating = false;
        runningMoveAnim = null;

        if (destinationCard)
            solitaireBoardBus.Publish(new BoardChannel.RequestCardHighlight(destinationCard));
        else if (destinationPile)
            solitaireBoardBus.Publish(new BoardChannel.RequestPileHighlight(destinationPile));
    }

    /// <summary>
    /// Kills both tweens with completion, resets the last shaken object to identity rotation and
    /// unit scale, then dehighlights and nulls all four source and destination fields.
    /// HintAnimationCancelled is published only if one of these held something, so a second call
    /// publishes nothing.
    /// </summary>
    public virtual void StopAnimation()
    {
        bool needToPublish = false;
        if (runningRotateAnim != null)
        {
            // Kill(true) completes the tween before killing it, so DOTween also runs its
            // OnComplete callback.
            runningRotateAnim.Kill(true);
            runningRotateAnim = null;
            needToPublish = true;
        }
        if (runningMoveAnim != null)
        {
            runningMoveAnim.Kill(true);
            runningMoveAnim = null;
            needToPublish = true;
        }
        if(currentlyAnimatedGO != null)
        {
            currentlyAnimatedGO.transform.DOKill(true);
            currentlyAnimatedGO.transform.localRotation = Quaternion.identity;
            currentlyAnimatedGO.transform.localScale = Vector3.one;
            currentlyAnimatedGO = null;
            needToPublish = true;
        }
        if (sourceCard != null)
        {
            solitaireBoardBus.Publish(new BoardChannel.RequestCardDehighlight(sourceCard));
            sourceCard = null;
            needToPublish = true;
        }
        if (sourcePile != null)
        {
            solitaireBoardBus.Publish(new BoardChannel.RequestPileDehighlight(sourcePile));
            sourcePile = null;
            needToPublish = true;
        }
        if (destinationCard != null)
        {
            solitaireBoardBus.Publish(new BoardChannel.RequestCardDehighlight(destinationCard));
            destinationCard = null;
            needToPublish = true;
        }
        if (destinationPile != null)
        {
            solitaireBoardBus.Publish(new BoardChannel.RequestPileDehighlight(destinationPile));
            destinationPile = null;
            needToPublish = true;
        }
        if (needToPublish)
            solitaireBoardBus.Publish(new BoardChannel.HintAnimationCancelled());
    }

	private void AtPauseGame(GameChannel.PauseGame e)
	{
        InterruptAnimation();
	}

	private void AtBeforeStopGame(GameChannel.BeforeStopGame e)
	{
        InterruptAnimation();
	}

	private void AtStopGame(GameChannel.StopGame e)
	{
		// Errors while stopping or unsubscribing are logged here instead of escaping the handler.
		try
		{
			InterruptAnimation();
		    RemoveListeners();
		}
		catch (Exception exception)
		{
			Debug.LogException(exception);
		}
	}

	private void RemoveListeners()
	{
		// Drops every subscription registered with this object as owner, including those a
		// subclass adds.
		solitaireBoardBus.RemoveAllListeners(this);
		EventBus.Instance.RemoveAllListeners(this);
	}

	/// <summary>
	/// Unity calls this with true when the application pauses; resuming does nothing.
	/// </summary>
	void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus)
		{
			InterruptAnimation();
		}
	}
}
