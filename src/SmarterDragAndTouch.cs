/*
 * Splits pointer input into touches and drags for subclasses, which override the At* hooks and the
 * CanTouch and CanDrag gates. A drag that ends within dragTimeThreshold seconds of its start is a
 * short swipe. If AtEndDrag does not consume it, it is also delivered as a touch. While isInDrag
 * is set, clicks and new drag starts are refused.
 */
using UnityEngine;
using System.Linq;
using Jalbelio.Base;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SmarterDragAndTouch : LanmeLia, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
	/// <summary>
	/// Time.time at which the current drag stops counting as a possible touch. For a drag begun at
	/// 5.0 with a 0.2 threshold it is 5.2, so an end at 5.15 is a short swipe.
	/// </summary>
	private float dragAsTouchTime = 0;
	public float dragTimeThreshold = 0.2f;

	public bool isInDrag { get; private set; }

	public void OnPointerClick(PointerEventData e)
	{
		MHPointerEventData ev = new MHPointerEventData(e);
		if(isInDrag) {
			// Test case : start fast dragging a card in a slot. last end drag was not finished yet, but new click comes in.
			return;
		}
		if (CanTouch())
		{
			Log("SmarterDrag", "Direct touch");
			AtTouch(ev);
			return;
		}
		else
		{
			AtTouchDiscarded(ev);
			return;
		}
	}

	public void OnBeginDrag(PointerEventData e)
	{
		MHPointerEventData ev = new MHPointerEventData(e);
		if (!CanDrag()) {
			return;
		}
		if(IsInWaitingDrag()) {
			// Test case, start dragging fast a card from slot. fast touch release is still in progress. 
			return;
		}
		if(isInDrag) {
			// A second begin while a drag is open closes the old drag with a blank event, not as a
			// short swipe, and starts no new drag.
			AtEndDrag(new MHPointerEventData(new PointerEventData(EventSystem.current)), false);
			return;
		}
		dragAsTouchTime = Time.time + dragTimeThreshold;

		AtBeginDrag(ev);

		// Set only after AtBeginDrag, so that hook runs while the flag still reads false.
		isInDrag = true;
	}

	public void OnEndDrag(PointerEventData e)
	{
		MHPointerEventData ev = new MHPointerEventData(e);
		if (!CanDrag())
		{
			isInDrag = false;
			return;
		}

		bool usedEndDrag = false;

		if (isInDrag)
		{
			Log("SmarterDrag", "AtEndDrag shortSwipe = " + IsInWaitingDrag());
			isInDrag = false;

			usedEndDrag = AtEndDrag(ev, IsInWaitingDrag());
		}
		
		// Runs when AtEndDrag returned false and also when no drag was open, as long as the
		// threshold window has not passed.
		if (!usedEndDrag && IsInWaitingDrag())
		{
			if(CanTouch()) {
			Log("SmarterDrag", "Treat OnEndDrag as a click too");
			AtTouch(ev);
			}else {
				Logger.Warn("Try to touch as small drag but CanTouch is false");
			}
			return;
		}
	}

	public void OnDrag(PointerEventData e)
	{
		MHPointerEventData ev = new MHPointerEventData(e);

		if (!CanDrag()) {
			return;
		}
		if(isInDrag) {
			AtDrag(ev);
		}
	}

	bool IsInWaitingDrag() {
		return (Time.time <= dragAsTouchTime);
	}

	// overridable
	protected virtual bool CanDrag()
	{
		return true;
	}

	protected virtual bool CanTouch()
	{
		return true;
	}

	protected virtual void AtTouch(MHPointerEventData e)
	{
		Logger.Warn(GetType().Name + " does not implement SmarterDragAndTouch.AtTouch");
	}

	protected virtual void AtTouchDiscarded(MHPointerEventData e) {
		Logger.Warn(GetType().Name + " does not implement SmarterDragAndTouch.AtTouchDiscarded");	
	}

	protected virtual void AtBeginDrag(MHPointerEventData e)
	{
		Logger.Warn(GetType().Name + " does not implement SmarterDragAndTouch.AtBeginDrag");
	}

	protected virtual void AtDrag(MHPointerEventData e)
	{
		Logger.Warn(GetType().Name + " does not implement SmarterDragAndTouch.AtDrag");
	}

	protected virtual bool AtEndDrag(MHPointerEventData e, bool isShortSwipe)
	{
		Logger.Warn(GetType().Name + " does not implement SmarterDragAndTouch.AtEndDrag");
		return false;
	}
}
