#pragma warning disable 0649
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using AlraVex;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.BoardV2;
using Jalbelio.BoardV2.AutoWin;
using Jalbelio.BoardV2.BonusManager;
using Jalbelio.BoardV2.Hint;
using Jalbelio.BoardV2.Magic;
using Jalbelio.BoardV2.NewGameButton;
using Jalbelio.BoardV2.Opponent;
using Jalbelio.BoardV2.Score;
using Jalbelio.BoardV2.Sound;
using Jalbelio.BoardV2.TrackingEvents;
using Jalbelio.BoardV2.Undo;
using SolitaireBoardModel = Jalbelio.BoardV2.SolitaireBoardModel;
using Card = Jalbelio.BoardV2.Card;
using DeckDealer = Jalbelio.BoardV2.DeckDealer;
using ScoreView = Jalbelio.BoardV2.Score.ScoreView;

namespace Jalbelio.Solitaire.Championships {
	/// <summary>
	/// The game controller of a CHA1 tournament round, on the GameModal prefab: the CHA1
	/// counterpart of GameTowerBoardV2. GameModal.AtModalShow calls StartGame, which builds one
	/// board per player of the round's match (the user's board, and an AI board that its
	/// PlayerAutoControllerBoardV2 plays), all dealt from the round's shuffle, with the managers
	/// they share (first-sent bonus, end of round, scores). An unfinished round of the user is
	/// replayed from its saved history. The round starts (GameChannel.StartGame) once the cards
	/// are shown and the game start screen has gone; the boards are released on detach.
	/// </summary>
	public class GameCHA1BoardV2 : GameKlondikeBase, IGameStarter, IGameRecycler {

		#region Variables
		public BlockerAnimator animationBlocker;
		public Transform animationContainer;
		public RectTransform tableauContainer;
		public RectTransform opponentTableauContainer;

		/// <summary>
		/// Objects of the modal whose SolitaireBoardGOComponents (buttons, score, timer views...)
		/// work on the user's board, and those that show the opponent's board.
		/// </summary>
		public List<GameObject> userBoardComponents = new List<GameObject>();
		public List<GameObject> opponentBoardComponents = new List<GameObject>();
		public ScoreView userScoreView;
		public ScoreView opponentScoreView;
		public GameObject undoButton;
		public GameObject magicButton;

		[HideInInspector]
		public List<GameObject> goToRelease = new List<GameObject>();

		protected BaseTournamentManager tournamentManager;
		protected Player user;

		protected List<Player> players = new List<Player>();
		protected List<SolitaireBoardModel> boards = new List<SolitaireBoardModel>();
		protected Dictionary<SolitaireBoardModel, SolitaireBoardView> boardViews = new Dictionary<SolitaireBoardModel, SolitaireBoardView>();
		protected List<SolitaireBoardView> initializedViews = new List<SolitaireBoardView>();
		protected SolitaireBoardModel userBoard;
		protected MultipleSolitaireBoardManagers sharedManagers;

		protected bool initStarted;
		protected bool listenersAttached;
		protected bool cardsShown;
		protected bool startScreenClosed;
		protected bool roundFinished;

		public override bool dealWasDone { get; protected set; }
		public override bool gameStarted { get; protected set; }
		public override bool gamePaused { get; protected set; }
		#endregion

		void Awake() {
			if (Instance != null) {
				throw new UnityException("Game Instance already exists!");
			}
			Instance = this;
		}

		private void OnDestroy() {
			if (Instance == this) {
				Instance = null;
			}
		}

		protected override void Start() {
			base.Start();
			AttachListeners();
		}

		/// <summary>
		/// Runs once, from Start or from StartGame when the modal is shown first.
		/// </summary>
		private void AttachListeners() {
			if (listenersAttached) {
				return;
			}
			listenersAttached = true;
			eventBus = EventBus.Instance;
			eventBus.AddListener<GameChannel.PauseGame>(this, AtPauseGame);
			eventBus.AddListener<GameChannel.ResumeGame>(this, AtResumeGame);
			eventBus.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStop);
			eventBus.AddListener<GameChannel.TheGameHasFinished>(this, AtGameFinished);
			eventBus.AddListener<TournamentChannel.GameStartModalAnimationExited>(this, AtGameStartScreenClosed);

			eventBus.Publish(new StickyChannel.ProviderRequestAsync<GameKlondikeBase>(this));
			eventBus.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, e => { tournamentManager = e.instance; });
			eventBus.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(this, e => { user = e.instance.userPlayer; });
		}

		#region IGameStarter
		public void StartGame() {
			// The modal can be shown before Start ran.
			AttachListeners();
			if (!initStarted) {
				StartCoroutine(StartInit());
			}
		}
		#endregion

		/// <summary>
		/// Boards and their managers first (the shared managers read every board's game data),
		/// then the views and the deal, then the power-ups and the replay of a saved round.
		/// </summary>
		private IEnumerator StartInit() {
			initStarted = true;

			ShuffleModel shuffle = GetCurrentShuffle();
			players = GetMatchPlayers();
			foreach (Player player in players) {
				InitSolitaireBoard(player, shuffle);
			}

			sharedManagers = new MultipleSolitaireBoardManagers();
			sharedManagers.bonusManager = new BonusManagerBoardV2(boards);
			sharedManagers.scoresManager = new PlayersScoreManager(boards);
			sharedManagers.endgameManager = new MultipleBoardEndGameManager(boards);
			foreach (SolitaireBoardModel board in boards) {
				board.sharedManagers = sharedManagers;
			}
			yield return null;

			yield return StartCoroutine(InitBoardPrefabs());

			foreach (SolitaireBoardModel board in boards) {
				board.managers.dealer.DealCards();
			}
			eventBus.Publish(new BoardV2Channel.BoardReadyAfterInitPlayer(userBoard));
			yield return null;

			InitPowerUps();
			dealWasDone = true;

			MoveHistoryDealer historyDealer = new MoveHistoryDealer(userBoard);
			historyDealer.LoadHistory();
			foreach (SolitaireBoardModel board in boards) {
				board.managers.scoreBonusCards.CalculateMissingCards();
			}
			historyDealer.DealCards();
			yield return null;

			// An AI board has one card view per suit on its foundations: only the user's cards
			// are hidden before they fade in.
			foreach (SolitaireBoardModel board in boards) {
				boardViews[board].DistributeCardsToPiles();
			}
			userBoard.boardAnimator.HideAllCards();
			yield return null;

			foreach (SolitaireBoardModel board in boards) {
				if (board != userBoard) {
					board.boardAnimator.FadeInAllCards(null, null);
				}
			}
			userBoard.boardAnimator.FadeInAllCards(null, AtCardsShown);
		}

		/// <summary>
		/// The match of the user in the current tournament round, or the practice match.
		/// </summary>
		protected virtual List<Player> GetMatchPlayers() {
			PlayerMatch match = null;
			TournamentManager cha1Manager = tournamentManager as TournamentManager;
			if (cha1Manager != null) {
				TournamentModel tournament = cha1Manager.GetCurrentTournamentModel() as TournamentModel;
				if (tournament != null) {
					match = tournament.GetCurrentUserMatch();
				} else if (cha1Manager.GetPracticeGameModel() != null) {
					match = cha1Manager.GetPracticeGameModel().GetPracticeMatch();
				}
			}

			List<Player> matchPlayers = new List<Player>();
			if (match != null) {
				for (int i = 0; i < match.GetPlayerCount(); i++) {
					matchPlayers.Add(match.GetPlayer(i));
				}
			} else if (user != null) {
				matchPlayers.Add(user);
			}
			if (matchPlayers.Count == 0) {
				throw new UnityException("GameCHA1BoardV2 has no match to play!");
			}
			return matchPlayers;
		}

		protected virtual ShuffleModel GetCurrentShuffle() {
			TournamentManager cha1Manager = tournamentManager as TournamentManager;
			if (tournamentManager != null && tournamentManager.GetCurrentTournamentModel() is TournamentModel) {
				return tournamentManager.GetCurrentTournamentModel().GetCurrentShuffle();
			}
			if (cha1Manager != null && cha1Manager.GetPracticeGameModel() != null) {
				return cha1Manager.GetPracticeGameModel().GetCurrentShuffle();
			}
			throw new UnityException("GameCHA1BoardV2 has no shuffle for the round!");
		}

		/// <summary>
		/// Every board is dealt the same shuffle. The user's board is animated and keeps the undo
		/// history of the round; an AI board is shown by its foundations only and is played by its
		/// auto controller.
		/// </summary>
		protected virtual void InitSolitaireBoard(Player player, ShuffleModel shuffle) {
			bool isUser = player.isLocalPlayer;
			SolitaireBoardModel board = new SolitaireBoardModel(isUser ? SolitaireBoardModel.AnimatorType.Animated : SolitaireBoardModel.AnimatorType.Opponent);
			board.player = player;
			// An AI player's board is an opponent board, not a second local one.
			player.isUsingOpponentBoard = !isUser;
			if (!board.OneWayFoundationsEnabled()) {
				board.boardController.cardRules = new KlondikeCardRules();
			} else {
				board.boardController.cardRules = new KlondikeCardRulesOneWayFoundations();
			}

			Shuffler<Card> shuffler = new Shuffler<Card>(shuffle.GetValue());
			board.boardController.boardState.AddCards(board.CreateCards(), Pile.Type.Initial, shuffler);

			board.managers = new SolitaireBoardManagers();
			board.managers.inputBlocker = new InputBlocker(board);
			board.managers.scoreBonusCards = new PlayerScoreBonusCardsBoardV2(board);
			board.managers.playerGameData = new PlayerGameDataBoardV2(board);
			board.managers.playerScoreCHA1 = new PlayerScoreCHA1(board);
			board.managers.moveHistory = new KlondikeMoveHistory(board);
			board.managers.undoManager = new UndoManager(board);
			board.managers.magicManager = new MagicManagerBoardV2(board);
			board.managers.dealer = new DeckDealer(board);

			if (isUser) {
				userBoard = board;
				board.managers.endGameTimer = new EndGameTimer(board);
				board.managers.newGameButtonManager = new NewGameButtonManager(board);
				board.managers.autoWin = new AutoWinBoardV2(board);
				board.managers.soundPlayer = new SoundPlayer(board);
				board.managers.trackingEventsManager = new TrackingEventsManager(board);
			} else {
				board.managers.soundPlayer = new OpponentSoundPlayer(board);
			}

			GameObject go = UnityEngine.Object.Instantiate(Jalbelio.TelvoZo.ResourceLoader.LoadPrefab(new FeatureSkinElementSlugs("PlayerBoard", isUser ? "SolitaireBoard" : "SolitaireBoardOpponent", null)));
			go.name = isUser ? "SolitaireBoardUser" : "SolitaireBoardOpponent";
			SolitaireBoardView view = go.GetComponent<SolitaireBoardView>();
			view.animationBlocker = animationBlocker;
			view.animationContainer = animationContainer;
			view.tableauContainer = isUser ? tableauContainer : (opponentTableauContainer != null ? opponentTableauContainer : go.GetComponent<RectTransform>());
			view.board = board;
			go.transform.SetParent(this.transform);

			boards.Add(board);
			boardViews[board] = view;
		}

		/// <summary>
		/// The user's piles go into the user slots (foundations, tableau, and the deck container
		/// with the draw and discard piles); an AI board only shows its foundations.
		/// </summary>
		private IEnumerator InitBoardPrefabs() {
			foreach (SolitaireBoardModel board in boards) {
				SolitaireBoardModel b = board;
				SolitaireBoardView view = boardViews[b];
				bool isUser = b == userBoard;

				AttachFoundationPiles(b, view, isUser ? "slot_foundation_user" : "slot_foundation_opponent", goToRelease);

				if (isUser) {
					AttachTableauPiles(b, view, goToRelease);

					yield return true;

					// The draw and discard piles come in one container.
					eventBus.Publish(new SlotChannel.AttachPrefab("DeckContainer", "DeckContainer", "slot_deck_user", (GameObject go) => {
						go.name = "DeckContainer";
						goToRelease.Add(go);
						PlayerDiscardView discardView = go.GetComponent<PlayerDiscardView>();
						PlayerDrawView drawView = go.GetComponent<PlayerDrawView>();
						if (discardView == null || drawView == null) {
							throw new UnityException("DeckContainer missing PlayerDiscardView or PlayerDrawView component!");
						}
						discardView.Init(b);
						view.AttachDiscard(discardView);
						drawView.Init(b);
						view.AttachDraw(drawView);
					}, this.gameObject));
				}

				eventBus.Publish(new SlotChannel.AttachPrefab("FloatingScores", "ScoreAnimationGenerator", isUser ? "score_animation_player" : "score_animation_opponent", (GameObject go) => {
					InitComponents(go, b);
				}, this.gameObject, false));

				// Only a view whose init has ended has pooled cards and piles to release.
				yield return StartCoroutine(view.Init());
				initializedViews.Add(view);
			}

			if (userScoreView != null) {
				userScoreView.AttachToBoardBus(userBoard);
			}
			if (opponentScoreView != null && GetFirstOpponentBoard() != null) {
				opponentScoreView.AttachToBoardBus(GetFirstOpponentBoard());
			}
			// The user's undo, magic and draw deck stay locked until the modal's ButtonManager
			// unlocks them at GameChannel.StartGame.
			ButtonManager buttonManager = GetComponent<ButtonManager>();
			if (buttonManager != null) {
				buttonManager.AddButtons(new Dictionary<InputBlocker.BlockedComponent, GameObject> {
					{ InputBlocker.BlockedComponent.Undo, undoButton },
					{ InputBlocker.BlockedComponent.Magic, magicButton },
					{ InputBlocker.BlockedComponent.DeckDraw, null },
				});
				buttonManager.Init(userBoard);
			}
			foreach (GameObject go in userBoardComponents) {
				if (go != null) {
					InitComponents(go, userBoard);
				}
			}
			foreach (GameObject go in opponentBoardComponents) {
				SolitaireBoardModel opponentBoard = GetFirstOpponentBoard();
				if (go != null && opponentBoard != null) {
					InitComponents(go, opponentBoard);
				}
			}
		}

		/// <summary>
		/// Hints for the user (button and history), and the hint strategy that the AI plays by.
		/// </summary>
		private void InitPowerUps() {
			foreach (SolitaireBoardModel board in boards) {
				board.managers.hintManager = new HintManager(board);
				board.managers.hintManager.strategy = new HintStrategy(board);
				if (board != userBoard) {
					board.managers.playerAutoController = new PlayerAutoControllerBoardV2(board);
				}
			}
		}

		private SolitaireBoardModel GetFirstOpponentBoard() {
			foreach (SolitaireBoardModel board in boards) {
				if (board != userBoard) {
					return board;
				}
			}
			return null;
		}

		private void AtCardsShown() {
			foreach (SolitaireBoardModel board in boards) {
				board.boardAnimator.OptimizeAllPiles();
			}
			cardsShown = true;
			BeginRound();
		}

		private void AtGameStartScreenClosed(TournamentChannel.GameStartModalAnimationExited e) {
			startScreenClosed = true;
			BeginRound();
		}

		/// <summary>
		/// The AI and the timers start with GameChannel.StartGame, so the round begins only when
		/// both the cards are shown and the start screen's countdown is over. A round that has
		/// finished, or whose boards were released, before their cards were shown (the round
		/// forfeited meanwhile) starts none.
		/// </summary>
		protected void BeginRound() {
			if (gameStarted || roundFinished || userBoard == null || !cardsShown || !startScreenClosed) {
				return;
			}
			gameStarted = true;
			eventBus.Publish(new GameChannel.StartGame(new List<Player>(players), userBoard.myBus, null, this));
		}

		#region Listeners
		public void AtPauseGame(GameChannel.PauseGame e) {
			gamePaused = true;
		}

		public void AtResumeGame(GameChannel.ResumeGame e) {
			gamePaused = false;
		}

		public void AtBeforeStop(GameChannel.BeforeStopGame e) {
			try {
				foreach (SolitaireBoardModel board in boards) {
					if (board != userBoard) {
						board.boardAnimator.FadeOutAllCards(null);
					}
				}
				if (userBoard != null) {
					userBoard.boardAnimator.FadeOutAllCards(null);
				}
			} catch (Exception ex) {
				Debug.LogException(ex);
			}
		}

		/// <summary>
		/// A round that finishes while its boards are still being built (forfeited in the
		/// background) builds no more: nothing is attached to its boards after its StopGame.
		/// </summary>
		public void AtGameFinished(GameChannel.TheGameHasFinished e) {
			StopAllCoroutines();
			roundFinished = true;
			gameStarted = false;
			eventBus.RemoveAllListeners(this);
			eventBus.RemoveStickyEvents(typeof(StickyChannel.ProviderRequestAsync<GameKlondikeBase>));
		}
		#endregion

		// ------------------ get/set for game instance
		public override void UserForfeit() {
			if (sharedManagers != null && sharedManagers.endgameManager != null) {
				sharedManagers.endgameManager.UserForfeit();
			}
		}

		/// <summary>
		/// Only the one-way foundation rules change a CHA1 deal's record.
		/// </summary>
		public override List<ShuffleModifiers> GetModifiers() {
			List<ShuffleModifiers> list = new List<ShuffleModifiers>();
			KlondikeCardRulesMHModule owf = LanmeLia.GetMHModule<KlondikeCardRulesMHModule>();
			if (owf != null && owf.one_way_foundations.AsBool) {
				list.Add(ShuffleModifiers.CantMoveCardsFromFoundation);
				if (!owf.owf_undo_disabled.AsBool) {
					list.Add(ShuffleModifiers.FoundationUndoEnabled);
				}
			}
			return list;
		}

		public override SolitaireBoardView GetBoardView(SolitaireBoardModel board) {
			SolitaireBoardView view;
			if (board != null && boardViews.TryGetValue(board, out view)) {
				return view;
			}
			throw new UnityException("Trying to get wrong SolitaireBoardModel from Game instance");
		}

		public override SolitaireBoardModel GetUserBoard() {
			return userBoard;
		}

		public override SolitaireBoardModel GetPlayerBoard(Player player) {
			foreach (SolitaireBoardModel board in boards) {
				if (board.player == player) {
					return board;
				}
			}
			return null;
		}

		// Recycling
		public List<GameObject> GetGOToRelease() {
			return goToRelease;
		}

		public void ClearGOToReleaseList() {
			goToRelease.Clear();
		}

		/// <summary>
		/// Called by GameModal on detach: the views give back their pooled cards and piles, and
		/// the boards and shared managers stop listening. A round ended while its boards were
		/// being built releases only the views already initialized.
		/// </summary>
		public void RecycleBoardV2() {
			foreach (SolitaireBoardView view in initializedViews) {
				if (view != null) {
					view.ReleasePooledObjects();
				}
			}
			initializedViews.Clear();
			if (sharedManagers != null) {
				sharedManagers.Release();
				sharedManagers = null;
			}
			foreach (SolitaireBoardModel board in boards) {
				board.Release();
			}
			boards.Clear();
			boardViews.Clear();
			userBoard = null;
			eventBus.RemoveAllListeners(this);
			eventBus.RemoveStickyEvents(typeof(StickyChannel.ProviderRequestAsync<GameKlondikeBase>));
		}
	}
}
