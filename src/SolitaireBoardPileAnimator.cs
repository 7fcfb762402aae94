/*
 * Moves a board's moving-pile view whenever MovingPileAnimateTo is published, either onto a given
 * card's position or onto the next visible slot of another pile. Durations no longer than the
 * current frame time jump straight to the target. Other durations run a linear DOTween move that
 * is tracked until it completes. solitaireBoardBus and boardViewModel must be assigned before
 * Init, and the board listener is removed on StopGame.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;

public class SolitaireBoardPileAnimator : LanmeLia
{
	public IEventBus solitaireBoardBus;
	public AlraVex.SolitaireBoardKlondikeVM boardViewModel;

	/// <summary>
	/// Holds the tweens in progress. Each tween removes itself in its OnComplete callback.
	/// </summary>
	List<DG.Tweening.Tweener> movingPileRunningAnimations = new List<DG.Tweening.Tweener>(10);

	public void Init() {
		AttachListeners();
	}

	public void AttachListeners() {
		solitaireBoardBus.AddListener<BoardChannel.MovingPileAnimateTo>(this, AtMovingPileAnimateTo );
	
		EventBus.Instance.AddListener<GameChannel.StopGame>(this, OnGameFinished);
	}


	Vector3 movingPileDestin;
	public void AtMovingPileAnimateTo(BoardChannel.MovingPileAnimateTo e)
	{
		if (boardViewModel == null)
			throw new UnityException("SolitaireBoardPileAnimator try to animate pile but no boardViewModel");

		GameObject movingPile = boardViewModel.pileModelToViewModel[e.movingPileModel].gameObject;
		// Moving the pile to the end of its sibling list draws it above its siblings while it
		// travels.
		movingPile.transform.SetAsLastSibling();

		if (e.targetCardModel != null)
			movingPileDestin = boardViewModel.cardModelToViewModel[e.targetCardModel].gameObject.transform.position;
		else if (e.toNextCardInPileModel != null)
		{
			// The moving pile's card-view count is passed to the destination's
			// GetNextVisibleCardPosition.
			int destCardViewCount = boardViewModel.pileModelToViewModel[e.movingPileModel].GetCardViewCount();
			movingPileDestin = boardViewModel.pileModelToViewModel[e.toNextCardInPileModel].GetNextVisibleCardPosition(destCardViewCount);
		}
		else
			throw new UnityException("Do not know where to move the moving pile!");
	
		// For example, the duration of 0 sent by AtTouchCard is at most one frame's deltaTime, so
		// the pile is placed immediately with no tween.
		if (e.animationTime <= Time.deltaTime)
		{
			movingPile.transform.position = movingPileDestin;
            onPileMoveAnimationFinished();
			return;
		}

        DG.Tweening.Tweener myTween = movingPile.transform.DOMove(movingPileDestin, e.animationTime).SetEase(Ease.Linear);
        myTween.OnComplete(() =>
		{
            onPileMoveAnimationFinished();
            movingPileRunningAnimations.Remove(myTween);
            return;
		});

        myTween.Play();

        movingPileRunningAnimations.Add(myTween);
	}
	
	public void onPileMoveAnimationFinished() {
    }

    private void OnGameFinished(GameChannel.StopGame e) {
        RemoveListeners();
    }

    private void RemoveListeners() {
        if(solitaireBoardBus != null) {
            solitaireBoardBus.RemoveAllListeners(this);
        }
    }

}
