/*
 * Variant of the hint animator in which the magic hint plays through the magic button's own child
 * animations instead of the base shake, and stopping sends those animations a Stop first. A debug
 * event can also start the same button animation.
 */
using UnityEngine;
using Jalbelio.Events;
using AlraVex;
using Jalbelio.SplitTests;
using Jalbelio.TelvoZo;

public class HintAnimatorTower : HintAnimator {

	public override void Init(SolitaireBoardKlondikeVM boardViewModel, GameObject deckReset, GameObject buttonMagic)
	{
		base.Init(boardViewModel, deckReset, buttonMagic);
		
		EventBus.Instance.AddListener<DebugChannel.TriggerMagicHint>(this, AtTriggerDebugMagicHint);
	}

	private void AtTriggerDebugMagicHint(DebugChannel.TriggerMagicHint ev)
	{
		AnimationHelper.StartAllAnimationsInChildren(buttonMagic, "StartHintAnimation");
	}

    /// <summary>
    /// Replaces the base magic path: any running hint is stopped and the draw and discard piles and
    /// their top cards are dehighlighted. Nothing is reparented, animating is left as is and no
    /// finish callback runs. animatedGO is not assigned here, so the start event carries the
    /// caller's value.
    /// </summary>
    protected override void AnimateMagicButton(ref GameObject animatedGO, ref GameObject originalParent, ref Vector3 originalLocalPosition)
    {
    	StopAnimation();
    	RequestPileDehighlight();
		AnimationHelper.StartAllAnimationsInChildren(buttonMagic, "StartHintAnimation");
		solitaireBoardBus.Publish(new BoardChannel.HintAnimationStart(HintPowerUp.HintType.Magic, animatedGO));
	}

	private void RequestPileDehighlight()
	{
        if (boardViewModel.pileDiscardView != null)
        {
            solitaireBoardBus.Publish(new BoardChannel.RequestPileDehighlight(boardViewModel.pileDiscardView));
            if (boardViewModel.pileDiscardView.GetLastCardView() != null)
            {
                solitaireBoardBus.Publish(new BoardChannel.RequestCardDehighlight(boardViewModel.pileDiscardView.GetLastCardView()));
            }
        }
        if (boardViewModel.pileDrawView != null)
        {
            solitaireBoardBus.Publish(new BoardChannel.RequestPileDehighlight(boardViewModel.pileDrawView));
            if (boardViewModel.pileDrawView.GetLastCardView() != null)
            {
                solitaireBoardBus.Publish(new BoardChannel.RequestCardDehighlight(boardViewModel.pileDrawView.GetLastCardView()));
            }
        }
    }

    public override void StopAnimation()
    {
    	// The button animations are told to stop before the base cleanup runs and publishes its
    	// events.
    	AnimationHelper.StartAllAnimationsInChildren(buttonMagic, "Stop");
    	base.StopAnimation();
    }
}
