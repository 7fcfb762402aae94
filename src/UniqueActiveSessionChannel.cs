/*
 * An event whose popupOpened flag reports whether a unique-active-session popup opened.
 */
using Jalbelio.Events;
using UnityEngine;

public class UniqueActiveSessionChannel : GameEvent
{
	public class UniqueActiveSessionModalAction : UniqueActiveSessionChannel
	{
		public bool popupOpened;

		public UniqueActiveSessionModalAction(bool popupOpened)
		{
			this.popupOpened = popupOpened;
		}
	}
}
