/*
 * A test UI handler that sends a magic move payload to the test Game's user board.
 */
using UnityEngine;
using DG.Tweening;
using Jalbelio.BoardV2;

namespace Jalbelio.BoardV2.Test.Magic
{
	public class MagicButton : MonoBehaviour
	{
		public void Magic()
		{
			Game.Instance.GetUserBoard().ProcessMovePayload(MovePayload.Magic());
		}
	}
}
