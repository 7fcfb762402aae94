/*
 * A Button that, after its own state transition, passes the state as an integer to every
 * SelectableStateGraphic on itself and its children.
 */
using AlraVex;
using UnityEngine;
using UnityEngine.UI;

public class ParentButton : Button
{
	protected override void DoStateTransition(SelectionState state, bool instant)
	{
		base.DoStateTransition(state, instant);

		SelectableStateGraphic[] selectables = GetComponentsInChildren<SelectableStateGraphic>();
		for (int i = 0; i < selectables.Length; ++i)
		{
			selectables[i].DoTransition((int)state);
		}
	}
}
