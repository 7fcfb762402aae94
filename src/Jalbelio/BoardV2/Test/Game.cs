/*
 * Bootstraps a test scene with a single Game instance; a second Awake throws. Init creates one
 * player and one animated board, paired with the SolitaireBoardView on the same GameObject. A
 * coroutine then waits a frame, assigns the board to the view and waits for the view's Init. After
 * two more frames it deals the cards and sets dealWasDone.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using AlraVex;

namespace Jalbelio.BoardV2.Test
{
	public class Game : MonoBehaviour
	{

		[System.NonSerialized]
		[HideInInspector]
		public List<SolitaireBoardModel> boards;

		[System.NonSerialized]
		[HideInInspector]
		public List<SolitaireBoardView> boardViews;
		private Dictionary<SolitaireBoardModel,SolitaireBoardView> boardToBoardView;

		private static Game instance;

		public bool dealWasDone { get; private set; }

		private List<Player> players = new List<Player>();

		public bool multiTouchEnabled = true;


		public static Game Instance
		{
			get
			{
				return instance;
			}
		}

		private void Awake()
		{
			if (instance != null)
				throw new UnityException("Game Instance already exists!");

			instance = this;

			Init();
			Input.multiTouchEnabled = multiTouchEnabled;
		}

		private void OnDestroy()
		{
			instance = null;
		}

		private void Init()
		{
			players.Add(new Player());
			
			boardViews = new List<SolitaireBoardView>(1);
			boardViews.Add(GetComponent<SolitaireBoardView>());
			boards = new List<SolitaireBoardModel>();
			boardToBoardView = new Dictionary<SolitaireBoardModel, SolitaireBoardView>();
			
			// boardViews holds one entry, so players[i] and boardViews[i] only pair up while there
			// is a single player.
			for (var i = 0; i < players.Count; i++)
			{
				var player = players[i];

				var boardModel = new SolitaireBoardModel(SolitaireBoardModel.AnimatorType.Animated);
				boardModel.player = player;
				
				boards.Add(boardModel);
				boardToBoardView.Add(boardModel, boardViews[i]);
			}

			StartCoroutine(InitCoroutine());
		}

		private IEnumerator InitCoroutine()
		{
			yield return true;

			boardViews[0].board = boards[0];
			// Dealing waits for the view's own Init coroutine to finish.
			yield return StartCoroutine(boardViews[0].Init());

			yield return true;
			yield return true;

			DeckDealer dealer = new DeckDealer(boards[0]);
			dealer.DealCards();
			dealWasDone = true;

			yield break;
		}

		public SolitaireBoardModel GetUserBoard()
		{
			return boards[0];
		}

		public SolitaireBoardView GetUserBoardView()
		{
			return boardViews[0];
		}

		public SolitaireBoardView GetBoardView(SolitaireBoardModel boardModel)
		{
			// Throws KeyNotFoundException for a board not created in Init.
			return boardToBoardView[boardModel];
		}

		public void Restart()
		{
			// Reloading destroys this object, and OnDestroy clears instance so the new Awake does
			// not throw.
			SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
		}
	}
}
