/*
 * Board view component whose initialization only stores the board model.
 */
using UnityEngine;

namespace Jalbelio.BoardV2.Avatar {
	public class AvatarView : SolitaireBoardGOComponent
	{
		public override void Init(SolitaireBoardModel boardModel)
		{
			myBoard = boardModel;
		}
	}
}
