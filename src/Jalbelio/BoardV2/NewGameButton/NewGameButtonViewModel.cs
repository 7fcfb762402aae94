/*
 * Shows or hides the board's new-game button container in response to EnableNewGameButton events
 * on the board's bus. The container starts hidden after Init. A click goes through a
 * ThrottleCallback that marks the player's game data as stuck and hides the container.
 * ReleaseObject drops the throttle and unsubscribes from the bus.
 */
using UnityEngine;
using Jalbelio.Events;

namespace Jalbelio.BoardV2.NewGameButton {
	public class NewGameButtonViewModel : SolitaireBoardGOComponent, IPoolRelease {
		public GameObject buttonContainer;

		protected ThrottleCallback throttleClick;

		public override void Init(SolitaireBoardModel boardModel) {
			myBoard = boardModel;

			// The container stays hidden until an EnableNewGameButton event arrives with enabled
			// set to true.
			buttonContainer.SetActive(false);

			throttleClick = new ThrottleCallback(delegate {
				myBoard.managers.playerGameData.IsStuck = true;
				buttonContainer.SetActive(false);
			}, null);

			AddListeners();
		}

		public void ReleaseObject() {
			throttleClick = null;
			if (myBoard != null) {
				myBoard.myBus.RemoveAllListeners(this);
			}
		}

		private void AddListeners () {
			myBoard.myBus.AddListener<BoardChannel.EnableNewGameButton>(this, AtEnableNewGameButton);
		}

		private void AtEnableNewGameButton(BoardChannel.EnableNewGameButton e) {
			buttonContainer.SetActive(e.enabled);
		}

		public void OnClick () {
			throttleClick.Trigger();
		}
	}
}
