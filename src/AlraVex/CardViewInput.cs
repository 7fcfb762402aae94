/*
 * Turns pointer input on a card into messages on the board's event bus. CanTouch and CanDrag gate
 * input, and the At* overrides publish BoardChannel messages on solitaireBoardBus. Taps and
 * discarded touches pass through throttled callbacks created in Start, while drag begin, drag and
 * end drag publish directly. A TouchCard message carries a callback that the board calls with
 * whether a move started, and that callback routes to AtSuccessMove or AtFailedMove.
 * boardViewModel and solitaireBoardBus are public and must be assigned before input arrives;
 * SendTouchCard throws when the bus is missing.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace AlraVex
{
public class CardViewInput : SmarterDragAndTouch
{
	public SolitaireBoardKlondikeVM boardViewModel;

	public IEventBus solitaireBoardBus;

	private CardViewModel cardViewModel;

	/// <summary>
	/// Taps go through this throttle with a 0.3 second throttle time. The callback takes no
	/// arguments, so the pointer data travels separately in clickEventPointerData.
	/// </summary>
	private ThrottleCallback clickEvent;

	private MHPointerEventData clickEventPointerData;

	private ThrottleCallback discardEvent;

	private MHPointerEventData discardEventPointerData;

	/// <summary>
	/// Set from outside through SetCanDragAndTouchDuringTutorial. When false it blocks touch and
	/// drag and also suppresses the discarded-touch event.
	/// </summary>
	private bool canDragAndTouchDuringTutorial = true;

	private void Start()
	{
		base.Start();
		// The CardViewModel must sit on the same GameObject, since CanTouch, CanDrag and every
		// published message use it.
		cardViewModel = base.gameObject.GetComponent<CardViewModel>();
		clickEvent
			= new ThrottleCallback(() =>
			{
				// The lambda reads the field when it runs, not when the throttle was built, so it
				// sends whatever pointer data AtTouch stored last.
				SendTouchCard(false, clickEventPointerData);
			}, "CardViewInput");
		clickEvent.throttleTime = 0.3f;

		discardEvent
			= new ThrottleCallback(() =>
			{
				SentTouchCardDiscarded(discardEventPointerData);
			}, "CardViewInput");
		discardEvent.throttleTime = 0.3f;
	}

	public void SetCanDragAndTouchDuringTutorial(bool canDragAndTouchDuringTutorial)
	{
		this.canDragAndTouchDuringTutorial = canDragAndTouchDuringTutorial;
	}

	/// <summary>
	/// A touch is refused when the card rules say the card cannot leave its current pile, when that
	/// pile is the Moving pile, when the card's view is still in transit, or when the tutorial lock
	/// is off. A card not yet mapped to a pile skips the rule checks and falls through to the later
	/// ones.
	/// </summary>
	protected override bool CanTouch()
	{
		if(boardViewModel != null && cardViewModel != null)
		{
			if(boardViewModel.getModel().cardModelToPileModel.ContainsKey(cardViewModel.GetCard()))
			{
				CardPileModel pile = boardViewModel.getModel().cardModelToPileModel[cardViewModel.GetCard()];
				if(boardViewModel.getModel().cardRules.CardCanBeMovedFrom(cardViewModel.GetCard(), pile) == false)
				{
					return false;
				}
				if(pile.pileType == CardPileType.Moving)
				{
					this.Log("CVI", "Do not touch ", "in Moving pile");
					return false;
				}
			}
		}


		if(cardViewModel.GetCard().hasViewInTransit)
		{
			this.Log("CVI", "Do not touch ", "in hasViewInTransit");
			return false;
		}


		if(!canDragAndTouchDuringTutorial)
		{
			return false;
		}
		return true;
	}

	protected override bool CanDrag()
	{
		if(boardViewModel != null && boardViewModel.getModel().cardModelToPileModel.ContainsKey(cardViewModel.GetCard()))
		{
			CardPileModel pile = boardViewModel.getModel().cardModelToPileModel[cardViewModel.GetCard()];
			if(boardViewModel.getModel().cardRules.CardCanBeMovedFrom(cardViewModel.GetCard(), pile) == false)
			{
				return false;
			}
		}

		if(cardViewModel.GetCard().hasViewInTransit)
		{
			this.Log("CVI", "Do not touch ", "in hasViewInTransit");
			return false;
		}

		// Dragging has a board-wide switch that touching does not check, so a tap can still be
		// sent while canDrag is false.
		if(!boardViewModel.getModel().canDrag)
		{
			this.Log("CVI", "Do not drag ", "getModel().canDrag == false");
			return false;
		}
		if(!canDragAndTouchDuringTutorial)
		{
			return false;
		}
		return true;
	}


	protected override void AtTouch(MHPointerEventData e)
	{
		clickEventPointerData = e;
		clickEvent.Trigger();
	}

	protected override void AtTouchDiscarded(MHPointerEventData e)
	{
		discardEventPointerData = e;
		discardEvent.Trigger();
	}

	protected override void AtBeginDrag(MHPointerEventData e)
	{
		// Starting a drag sends the same TouchCard message as a tap, with isStartDrag true, so the
		// board picks up the card through one path.
		SendTouchCard(true, e);
	}

	protected override void AtDrag(MHPointerEventData e)
	{
		solitaireBoardBus.Publish(new BoardChannel.MovingPileDrag(e));
	}

	protected override bool AtEndDrag(MHPointerEventData e, bool isShortSwipe)
	{
		this.Log("CVI", "OnEndDrag isShortSwipe=", isShortSwipe.ToString());
		var action = new BoardChannel.MovingPileEndDrag(e, cardViewModel, isShortSwipe);
		solitaireBoardBus.Publish(action);
		// The flag is read from the action after Publish returns, so it reports whatever the
		// board's handlers wrote to it while handling the end-drag message.
		return action.destinationWasValidAndMoveWasMade;
	}

	/// <summary>
	/// Send touch/drag to board
	/// </summary>
	private void SendTouchCard(bool isStartDrag, MHPointerEventData pointerData)
	{
		if(solitaireBoardBus == null)
		{
			throw new UnityException("CVI on touch but no solitaireBoardBus");
		}

		// The board calls this with whether a move started: true publishes TouchCardSucceded, and
		// false goes to AtFailedMove.
		BoardChannel.AtFinish callback = (startedMove) =>
		{
			if(startedMove)
			{				
				AtSuccessMove();
			}
			else
			{
				AtFailedMove();
			}
		};

		solitaireBoardBus.Publish(new BoardChannel.TouchCard(cardViewModel, callback, isStartDrag, pointerData));

		this.Log("CVI", "Click ", " Drag : " + isStartDrag.ToString(), cardViewModel.GetCard().ToString());
	}

	private void SentTouchCardDiscarded(MHPointerEventData pointerData)
	{
		if(canDragAndTouchDuringTutorial)
		{
			solitaireBoardBus.Publish(new BoardChannel.TouchCardDiscarded(cardViewModel));
		}
	}

	private void AtSuccessMove()
	{
		this.Log("CVI", "on success move", cardViewModel.GetCard().ToString());
		solitaireBoardBus.Publish(new BoardChannel.TouchCardSucceded(cardViewModel));
	}

	public void AtFailedMove()
	{
		this.Log("CVI", "on failed move", cardViewModel.GetCard().ToString());
		// Only cards flagged sendWrongMoveEvent play the INVALID animation on their children and
		// publish TouchCardFailed. Other failed touches are only logged.
		if(cardViewModel.GetCard().sendWrongMoveEvent)
		{
			AnimationHelper.StartAllAnimationsInChildren(gameObject, "INVALID");
			solitaireBoardBus.Publish(new BoardChannel.TouchCardFailed(cardViewModel));
		}
	}
}
}
