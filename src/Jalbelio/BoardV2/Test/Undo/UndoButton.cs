/*
 * A test UI handler that sends an undo payload to the test Game's user board only when its input
 * blocker allows Undo.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Jalbelio.BoardV2.Test.Undo
{
	public class UndoButton : MonoBehaviour
	{
		public void Undo()
		{
			var board = BoardV2.Test.Game.Instance.GetUserBoard();
			if (board.managers.inputBlocker.CanClick(InputBlocker.BlockedComponent.Undo))
			{
				var payload = UndoMovePayload.Undo();
				board.ProcessMovePayload(payload);
			}
		}

		/// <summary>
		/// Sends two undos two frames apart and skips the input blocker check.
		/// </summary>
		private IEnumerator TestDoubleUndo()
		{
			var userBoard = BoardV2.Test.Game.Instance.GetUserBoard();
			userBoard.ProcessMovePayload(UndoMovePayload.Undo());
			yield return true;
			yield return true;
			userBoard.ProcessMovePayload(UndoMovePayload.Undo());
		}
	}
}
