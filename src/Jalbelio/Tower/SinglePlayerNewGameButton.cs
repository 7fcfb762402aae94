/*
 * A UI button that publishes a single-player new-game request on each click, through a
 * ThrottleCallback keyed "NewGameButton".
 */
using Jalbelio.Base;
using Jalbelio.Events;
using AlraVex;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Jalbelio.Tower
{
	public class SinglePlayerNewGameButton : LanmeLia, IPointerClickHandler
	{
		protected ThrottleCallback eventTrigger;
		static System.Action bop;

		public SinglePlayerNewGameButton()
		{
		}

		public void AttachToBoard(SolitaireBoardModel board)
		{
			eventTrigger = new ThrottleCallback(() => { EventBus.Instance.Publish(new GameChannel.NewGameSinglePlayerPressed(false)); }, "NewGameButton");
		}

		public void OnPointerClick(PointerEventData e)
		{
			// AttachToBoard must run first, because it creates eventTrigger.
			eventTrigger.Trigger();
		}
	}
}
