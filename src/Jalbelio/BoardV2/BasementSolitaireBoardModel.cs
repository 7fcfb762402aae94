/*
 * Board model variant whose InitController override gives the board a BasementBoardController;
 * construction is otherwise left to SolitaireBoardModel.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;

namespace Jalbelio.BoardV2
{
	public class BasementSolitaireBoardModel : SolitaireBoardModel
	{
		public BasementSolitaireBoardModel(AnimatorType animatorType) : base(animatorType)
		{
			
		}

		protected override void InitController()
		{
			boardController = new BasementBoardController(this);
		}
	}
}
