/*
 * Board controller for basement games that replaces its board state with a BasementBoardState
 * built with arguments 4 and 7.
 */
using UnityEngine;
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;

namespace Jalbelio.BoardV2
{
	public class BasementBoardController : BoardController
	{
		public BasementBoardController(SolitaireBoardModel model) : base(model)
		{
			this.boardState = new BasementBoardState(4, 7);
		}
	}
}
