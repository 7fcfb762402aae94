namespace Jalbelio.BoardV2
{
	using UnityEngine;
	using UnityEngine.EventSystems;
	using UnityEngine.UI;

	/// <summary>
	/// A tap on the draw deck first asks the board to reset it (only an empty draw deck resets),
	/// then taps the top card.
	/// </summary>
	public class DrawDeckInput : SolitaireBoardGOComponent, IPointerClickHandler
	{
		public DrawDeckInput() : base()
		{
		}

		public override void Init(SolitaireBoardModel boardModel)
		{
			myBoard = boardModel;
		}

		#region IPointerClickHandler interface
		public void OnPointerClick(PointerEventData e)
		{
			// The input blocker is checked first, so the reset is never attempted while deck input
			// is blocked. The reset is refused while the draw deck has cards; the top card is
			// tapped either way.
			if (myBoard.managers.inputBlocker.CanClick(InputBlocker.BlockedComponent.DeckDraw))
			{
				myBoard.ProcessMovePayload(MovePayload.ResetDrawDeck());
				Pile deckDraw = myBoard.boardController.boardState.GetPile(Pile.Type.DeckDraw, 0);
				// After a reset the pile can still be empty, so the top card is tapped only when
				// one exists.
				if (deckDraw.Count > 0)
				{
					myBoard.ProcessMovePayload(MovePayload.CardTap(deckDraw.GetLastCard()));
				}
			}
		}
		#endregion

		#region Solitaire BoardComponent interface
		public void Release()
		{
			OnDestroy();
		}
		#endregion
	}
}
