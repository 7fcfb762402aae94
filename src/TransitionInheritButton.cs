/*
 * A Button that repeats its state transitions on a list of SelectableStateGraphic objects,
 * skipping null entries, and ignores clicks while canClick is false.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TransitionInheritButton : Button
{
	public SelectableStateGraphic[] otherButtons;
	public bool canClick = true;

	protected override void DoStateTransition(SelectionState state, bool instant)
	{
		base.DoStateTransition(state, instant);

		if (otherButtons != null)
		{
			foreach (SelectableStateGraphic otherButton in otherButtons)
			{
				if (otherButton != null)
				{
					otherButton.DoTransition((int)state);
				}
			}
		}
	}

	public override void OnPointerClick(PointerEventData eventData)
	{
		// Only the click is blocked; visual state transitions still run.
		if (canClick)
		{
			base.OnPointerClick(eventData);
		}
	}
}
