/*
 * Shows an auto-win message object 0.4 seconds after the user's board publishes an AutoWin event,
 * and hides it at Start and before a game stops. The board listener is registered on every
 * StartGame and removed together with the global listeners in RemoveListeners.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using DG.Tweening;
using UnityEngine;

namespace Jalbelio.BoardV2.AutoWin {
	public class AutoWinMessageBoardV2 :LanmeLia
	{
		public GameObject autoWinMessage;
		private SolitaireBoardModel myBoard;

		private void Start()
		{
			base.Start();
			SetAutoWinMessage(false);
			AttachListeners();
		}

		private void AttachListeners()
		{
			EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
			EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
		}
		
		private void AtStartGame(GameChannel.StartGame e)
		{
			myBoard = GameKlondikeBase.Instance.GetUserBoard();
			if (myBoard != null && myBoard.myBus != null)
			{
				myBoard.myBus.AddListener<BoardChannel.AutoWin>(this, delegate(BoardChannel.AutoWin autoWin)
				{
					Sequence seq = DOTween.Sequence();
					
					seq.AppendInterval(0.4f);
					seq.AppendCallback(delegate()
					{
						SetAutoWinMessage(true); 
					});
					
					seq.Play();
				});
			}
		}

		private void AtBeforeStopGame(GameChannel.BeforeStopGame e)
		{
			SetAutoWinMessage(false);
			RemoveListeners();
		}
		
		private void SetAutoWinMessage(bool setEnabled)
		{
			if (autoWinMessage != null)
			{
				autoWinMessage.SetActive(setEnabled);
			}
		}
		
		/// <summary>
		/// Removes this object's listeners from the board bus and from the global bus, including
		/// the StartGame listener added in Start.
		/// </summary>
		private void RemoveListeners()
		{
			if (myBoard != null && myBoard.myBus != null)
			{
				myBoard.myBus.RemoveAllListeners(this);
			}

			EventBus.Instance.RemoveAllListeners(this);
		}
	}
}
