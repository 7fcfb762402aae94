/*
 * Runs one tower solitaire round on a single user board. Start registers event-bus listeners and
 * picks up shared services through sticky provider events, then starts a coroutine chain. That
 * chain builds the board model and its managers, attaches the pile prefabs, loads move history and
 * the player helper, then fades the cards in and publishes StartGame. When the basement module is
 * enabled, a different model, board prefab and light deck are used, and basement card rules apply
 * only while basement storage is active. The stop paths lock touch input, fade the cards out,
 * detach listeners and release the banner, after which pooled objects are released a few per
 * frame.
 */
#pragma warning disable 0649
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using AlraVex;
using Jalbelio.Events;
using Jalbelio.Base;
using Jalbelio.Navigation;
using static Jalbelio.Navigation.Manager;
using Jalbelio.Modals;
using Jalbelio.BoardV2;
using Jalbelio.BoardV2.Animations;
using Jalbelio.BoardV2.AutoWin;
using Jalbelio.BoardV2.Score;
using Jalbelio.BoardV2.Hint;
using Jalbelio.BoardV2.Sound;
using Jalbelio.BoardV2.Undo;
using Jalbelio.Framework.PersistentConnection;
using Jalbelio.Tower;
using Jalbelio.Tower.Basement;
using Jalbelio.Reshuffle;
using Jalbelio.ToastNotifications;
using SolitaireBoardModel = Jalbelio.BoardV2.SolitaireBoardModel;
using Card = Jalbelio.BoardV2.Card;
using DeckDealer = Jalbelio.BoardV2.DeckDealer;

namespace Jalbelio.Tower {
	/// <summary>
	/// Kept as the single Instance from Awake until OnDestroy; provides the user board and its view
	/// to other code through the GameKlondikeBase overrides at the end.
	/// </summary>
	public class GameTowerBoardV2 : GameKlondikeBase, IModalEventListener, IGameRecycler {

		#region Variables
		/// <summary>
		/// This field and the two containers below are handed to the board view in
		/// InitSolitaireBoard.
		/// </summary>
		public BlockerAnimator animationBlocker;
		public Transform animationContainer;
		public RectTransform tableauContainer;
		public Transform basementBatterySlot;
		public Transform basementBannerSlot;

		protected ShuffleManager shuffleManager;
		protected TowerTournamentManager tournamentManager;
		protected PlayerStorageTowerBase storage;

		protected Player user;

		/// <summary>
		/// Collects the discard, draw, light-deck and foundation/tableau prefabs attached during
		/// init; ReleaseObjectSlowly returns each to the pool and then clears the list.
		/// </summary>
		[HideInInspector]
		public List<GameObject> goToRelease = new List<GameObject>();

		private BasementMHModule basementModule;
		private BasementInventoryBatteryMaker basementBatteryMaker;

		private ToastNotificationsManager toastNotificationsManager;

		private GameObject touchInputLayer;
		private MenuBarTower menuBar;
		/// <summary>
		/// Mirrors the last value given to SetTouchInputLocked, whether or not a touch layer
		/// exists; AtModalClickClose reads it.
		/// </summary>
		private bool inputIsLocked;
		private CrossPromo.RandomBannerVM bannerAdViewModel;
		/// <summary>
		/// Top navigation node at the time the provider answered; the modal-changed listener
		/// compares against it to tell whether the game's own node is frontmost.
		/// </summary>
		private Node parentNode;

		/// <summary>
		/// Guards StartInit so the init coroutine is launched at most once.
		/// </summary>
		protected bool initStarted;

		#region TriStateVariables
		/// <summary>
		/// True from CustomInAnimationFinished until AtBeforeStop; until then, modal changes do not
		/// touch toasts or auto-hint, and leaderboard resets do not open the new-leaderboard menu.
		/// </summary>
		protected bool gameIsReady;

		/// <summary>
		/// Set when a reshuffle animation starts and cleared at game start; while set, toasts
		/// resume after a 0.2 second delay instead of immediately.
		/// </summary>
		protected bool reshuffleUsed;
		/// <summary>
		/// Set at game start when the previous result was PreReshuffle;
		/// AtTournamentStartTransitionComplete then skips the unboxing animation once and clears
		/// it.
		/// </summary>
		protected bool isGameStartAfterReshuffle;

		public override bool dealWasDone { get; protected set; }
		public override bool gameStarted { get; protected set; }
		public override bool gamePaused { get; protected set; }
		#endregion

		protected SolitaireBoardModel boardModel;
		protected SolitaireBoardView boardView;

		private static NavigationChannel.Open.OpenNodeCallback boc;
		#endregion


		/// <summary>
		/// Enforces one instance: a second instance throws instead of replacing the first.
		/// </summary>
		void Awake() {
			if (Instance != null) {
				throw new UnityException("Game Instance already exists!");
			}
			Instance = this;
		}

		private void OnDestroy() {
			Instance = null;
		}

		#region Lifecycle
		// Start is called before the first frame update
		void Start() {
			// Read once here; every basement branch below checks it for null and for its enabled
			// flag before use.
			basementModule = LanmeLia.GetMHModule<BasementMHModule>();
			base.Start();

			// Found by name; if no such object exists, SetTouchInputLocked only records the flag.
			touchInputLayer = GameObject.Find("TouchInputLayer");

			// This will most likely get immediately updated when the first pile is attached to tablet
			SetTouchInputLocked(true);

			eventBus.AddListener<GameChannel.PauseGame>(this, AtPauseGame);
			eventBus.AddListener<GameChannel.ResumeGame>(this, AtResumeGame);
			eventBus.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStop);
			eventBus.AddListener<GameChannel.TheGameHasFinished>(this, AtGameFinished);
			eventBus.AddListener<GameChannel.NewGameSinglePlayerPressed>(this, AtNewGameWillStart);
			eventBus.AddListener<GameChannel.NewLeaderboardPlayPressed>(this, AtNewLeaderboardWillStart);

			// Offers this instance as the GameKlondikeBase provider; DetachListeners removes this
			// sticky event again.
			eventBus.Publish<StickyChannel.ProviderRequestAsync<GameKlondikeBase>>(new StickyChannel.ProviderRequestAsync<GameKlondikeBase>(this));
			// The cast uses "as", so tournamentManager stays null if the provider is a different
			// BaseTournamentManager type, and StartInit would then fail on it.
			eventBus.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, (ev) => { tournamentManager = ev.instance as TowerTournamentManager; });
			eventBus.AddListener<StickyChannel.ProviderRequestAsync<ShuffleManager>>(this, (ev) => { shuffleManager = ev.instance; });
			eventBus.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(this, (ev) => { user = ev.instance.userPlayer; });
			eventBus.AddListener<StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>>(this, (e) => { storage = e.instance; });
			eventBus.AddListener<StickyChannel.ProviderRequestAsync<ToastNotificationsManager>>(this, (e) => { toastNotificationsManager = e.instance; });
			eventBus.AddListener<StickyChannel.ProviderRequestAsync<NodeTransitionsViewModel>>(this, (e) => { parentNode = e.instance.GetTopNode(); });
			// Pauses toasts and auto-hint while another node's modal is frontmost, and resumes
			// them when the game's own node becomes current again. Auto-hint is touched only once
			// the game has started.
			eventBus.AddListener<SlotChannel.CurrentModalChanged>(this, (SlotChannel.CurrentModalChanged e) => {
				if (parentNode != null && gameIsReady) {
					// Check if this node is ours or extended menu on top
					if (e.modalVM.node != parentNode) {
						eventBus.Publish(new ToastNotificationsChannel.PauseToasts(false));
						if (gameStarted) {
							boardModel.myBus.Publish(new AutoHintChannel.PauseAutoHint());
						}
					} else {
						if (reshuffleUsed) {
							eventBus.Publish(new ToastNotificationsChannel.ResumeToasts(0.2f));
						} else {
							eventBus.Publish(new ToastNotificationsChannel.ResumeToasts(0f));
						}
						if (gameStarted) {
							boardModel.myBus.Publish(new AutoHintChannel.ResumeAutoHint());
						}
					}
				}
			});

			// StartInit reads tournamentManager, shuffleManager, user and storage, so it is
			// launched only after the provider listeners above have been registered.
			if (!initStarted) {
				StartCoroutine(StartInit());
			}

			// Opens the new-leaderboard menu only when the reset moves to a new leaderboard and
			// the board is ready.
			eventBus.AddListener<LeaderboardChannel.LeaderboardReset>(this, e => {
				if (e.movingToNewLeaderboard && gameIsReady)
					eventBus.Publish(new NavigationChannel.Open(new DrabeLia.NewLeaderboardMenuScreen(ScreenType.Modal)));
			});

			eventBus.AddListener<CIL.CilEventChannel.IdentitySwitchFinished>(this, AtIdentitySwitchFinished);

			// Connection loss pauses auto-win and rejoining resumes it; see AtKickedFromRoom and
			// AtJoinedRoom.
			eventBus.AddListener<PersistentConnectionChannel.KickedFromRoom>(this, AtKickedFromRoom);
			eventBus.AddListener<PersistentConnectionChannel.OnJoinedRoom>(this, AtJoinedRoom);

			eventBus.AddListener<ReshuffleChannel.StartReshuffleAnimation>(this, AtReshuffleWillStart);
			eventBus.AddListener<BasementChannel.StartBasementTransition>(this, AtStartBasementTransition);

			eventBus.AddListener<NavigationChannel.AutoClose>(this, AtAutoCloseNode);

			// Transitioning events
			eventBus.AddListener<TowerChannel.TournamentStartTransitionComplete>(this, AtTournamentStartTransitionComplete);
		}

		/// <summary>
		/// The order matters. The tournament round is started first because InitSolitaireBoard
		/// reads its current shuffle. Cards are placed in piles and hidden before FinishInit fades
		/// them in.
		/// </summary>
		private IEnumerator StartInit() {
			initStarted = true;
			eventBus.Publish<TournamentChannel.TournamentOriginChanged>(new TournamentChannel.TournamentOriginChanged(TournamentStartOrigin.MainMenu));
			tournamentManager.StartTournamentOrNextRound(shuffleManager);
			yield return StartCoroutine(InitPlayer(user));
			yield return null;

			boardView.DistributeCardsToPiles();
			boardModel.boardAnimator.HideAllCards();

			yield return null;

			FinishInit();
		}

		/// <summary>
		/// Each step waits a frame. The model must exist before prefabs attach to it, the deal
		/// happens inside InitBoardPrefabs, and the hint, helper and history setup run after the
		/// deal.
		/// </summary>
		protected IEnumerator InitPlayer(Player player) {

			yield return null;

			InitSolitaireBoard(player);
			yield return null;
			eventBus.Publish(new GameChannel.RowResizerLaunch());

			yield return StartCoroutine(InitBoardPrefabs(player));
			eventBus.Publish(new BoardV2Channel.BoardReadyAfterInitPlayer(boardModel));

			yield return StartCoroutine(InitPower_Ups(player));
			//non-essential async prefab loading
			yield return StartCoroutine(InitAds());
		}

		/// <summary>
		/// The model type depends only on the module flag, but basement card rules also need active
		/// basement storage, so a basement model can run standard Klondike rules.
		/// One-way-foundation variants are chosen from the model's own setting.
		/// </summary>
		protected virtual void InitSolitaireBoard(Player user) {
			if (basementModule != null && basementModule.enabled.AsBool) {
				boardModel = new BasementSolitaireBoardModel(SolitaireBoardModel.AnimatorType.Animated);
			} else {
				boardModel = new SolitaireBoardModel(SolitaireBoardModel.AnimatorType.Animated);
			}
			boardModel.player = user;
			if (basementModule != null && basementModule.enabled.AsBool && BasementPlayerStorage.Instance != null && BasementPlayerStorage.Instance.IsActive()) {
				if (!boardModel.OneWayFoundationsEnabled()) {
					boardModel.boardController.cardRules = new BasementKlondikeCardRules();
				} else {
					boardModel.boardController.cardRules = new BasementKlondikeCardRulesOneWayFoundations();
				}
			} else {
				if (!boardModel.OneWayFoundationsEnabled()) {
					boardModel.boardController.cardRules = new KlondikeCardRules();
				} else {
					boardModel.boardController.cardRules = new KlondikeCardRulesOneWayFoundations();
				}
			}

			// The initial cards are added in the order given by the current shuffle of the
			// tournament model started in StartInit.
			Shuffler<Card> shuffler = new Shuffler<Card>(tournamentManager.GetCurrentTournamentModel().GetCurrentShuffle().GetValue());
			boardModel.boardController.boardState.AddCards(boardModel.CreateCards(), Pile.Type.Initial, shuffler);

			// A fresh manager set is built for each board, and every manager receives the model it
			// serves.
			boardModel.managers = new SolitaireBoardManagers();

			boardModel.managers.inputBlocker = new InputBlocker(boardModel);

			boardModel.managers.scoreBonusCards = new PlayerScoreBonusCardsBoardV2(boardModel);
			boardModel.managers.playerScoreTower = new BoardV2.Score.PlayerScoreTower(boardModel);
			boardModel.managers.moveHistory = new KlondikeMoveHistory(boardModel);
			boardModel.managers.endGameManger = new TowerEndGameManagerBoardV2(boardModel);
			boardModel.managers.undoManager = new UndoManager(boardModel);
			boardModel.managers.playerGameData = new PlayerGameDataBoardV2(boardModel);
			boardModel.managers.magicManager = new BoardV2.Magic.MagicManagerAndEventsBoardV2(boardModel);
			boardModel.managers.dealer = new DeckDealer(boardModel);

			boardModel.managers.magnet = new BoardV2.Magnet.MagnetBoardV2(boardModel);
			boardModel.managers.autoWin = new BoardV2.AutoWin.AutoWinBoardV2(boardModel);
			boardModel.managers.soundPlayer = new SoundPlayer(boardModel);
			boardModel.managers.trackingEventsManager = new BoardV2.TrackingEvents.TrackingEventsManager(boardModel);

			// The light deck and its cards exist only in basement mode; InitPower_Ups deals them
			// only when this dealer was created.
			if (basementModule != null && basementModule.enabled.AsBool) {
				boardModel.managers.basementBoardManager = new BasementBoardManager(boardModel);
				boardModel.managers.basementLightCardDealer = new BasementLightCardDealer(boardModel);
				boardModel.boardController.boardState.AddCards(boardModel.managers.basementLightCardDealer.CreateCards(), Pile.Type.LightDeck, null);
			}
			// The view is parented under this object, so GetComponentsInChildren in
			// ReleaseObjectSlowly can reach it.
			GameObject i = GetBoardPrefabCopy();
			i.name = "SolitaireBoardUser";
			boardView = i.GetComponent<SolitaireBoardView>();
			boardView.animationBlocker = animationBlocker;
			boardView.animationContainer = animationContainer;
			boardView.tableauContainer = tableauContainer;
			boardView.board = boardModel;

			i.transform.SetParent(this.transform);
		}

		/// <summary>
		/// Uses the same module check as the model choice, so a basement model is always paired
		/// with the basement board prefab.
		/// </summary>
		protected virtual GameObject GetBoardPrefabCopy() {
			GameObject boardPrefab;
			if (basementModule == null || !basementModule.enabled.AsBool) {
				boardPrefab = UnityEngine.Object.Instantiate(Jalbelio.TelvoZo.ResourceLoader.LoadPrefab(new FeatureSkinElementSlugs("PlayerBoard", "SolitaireBoard", null)));
			} else {
				boardPrefab = UnityEngine.Object.Instantiate(Jalbelio.TelvoZo.ResourceLoader.LoadPrefab(new FeatureSkinElementSlugs("PlayerBoard", "BasementSolitaireBoard", null)));
			}
			return boardPrefab;
		}

		/// <summary>
		/// Deals only after InitBoardPrefabsUser1 has attached the piles and awaited the view's
		/// Init.
		/// </summary>
		private IEnumerator InitBoardPrefabs(Player user) {
			//sequential prefab loading - not required to be on different sets, but stays to be safe
			yield return StartCoroutine(InitBoardPrefabsUser1());

			boardModel.managers.dealer.DealCards();
		}

		/** Manages the player FoundationView, PlayerTableau, and Discard/Draw/Deal piles
		 */
		private IEnumerator InitBoardPrefabsUser1() {
			// Foundation and tableau piles attach synchronously and register their objects in
			// goToRelease.
			AttachFoundationPiles(boardModel, boardView, "slot_foundation_user", goToRelease);
			AttachTableauPiles(boardModel, boardView, goToRelease);

			yield return true;

			//sequential loading in case it is only 1 core or no difference, extra requests would be overkill
			eventBus.Publish(new SlotChannel.AttachPrefab("PlayerBoard", "PlayerDiscard", "slot_discard_user", (GameObject go) => {
				go.name = "DiscardPile";
				goToRelease.Add(go);
				PlayerDiscardView playerDiscardView = go.GetComponent<PlayerDiscardView>();
				if (playerDiscardView == null) {
					throw new UnityException("PlayerDiscard missing PlayerDiscardView component!");
				}
				playerDiscardView.Init(boardModel);
				boardView.AttachDiscard(playerDiscardView);
			}, this.gameObject));

			eventBus.Publish(new SlotChannel.AttachPrefab("PlayerBoard", "PlayerDraw", "slot_draw_user", (GameObject go) => {
				go.name = "DrawPile";
				goToRelease.Add(go);
				PlayerDrawView playerDrawView = go.GetComponent<PlayerDrawView>();
				if (playerDrawView == null) {
					throw new UnityException("PlayerDraw missing PlayerDrawView component!");
				}
				playerDrawView.Init(boardModel);
				boardView.AttachDraw(playerDrawView);
			}, this.gameObject));

			if (basementModule != null && basementModule.enabled.AsBool) {
				eventBus.Publish(new SlotChannel.AttachPrefab("PlayerBoard", "LightDeckPile", "slot_light_deck", (GameObject go) => {
					go.name = "LightDeckPile";
					goToRelease.Add(go);
					PlayerLightCardPileView lightCardPileView = go.GetComponent<PlayerLightCardPileView>();
					if (lightCardPileView == null) {
						throw new UnityException("PlayerDraw missing PlayerDrawView component!");
					}
					lightCardPileView.Init(boardModel);
					boardView.AttachLightDeck(lightCardPileView);
				}, this.gameObject));
			}

			// The score generator is wired to the model but is not added to goToRelease.
			eventBus.Publish(new SlotChannel.AttachPrefab("FloatingScores", "ScoreAnimationGenerator", "score_animation_player", (GameObject go) => {
				InitComponents(go, boardModel);
			}, this.gameObject, false));

			// The view's Init is awaited only after all attach requests above have been published.
			yield return StartCoroutine(boardView.Init());
		}

		/// <summary>
		/// Order matters here. dealWasDone is set before the history is loaded. The helper inspects
		/// the loaded history before clearing it, missing bonus cards are calculated next, and the
		/// light deck is dealt before the history dealer's DealCards runs last.
		/// </summary>
		private IEnumerator InitPower_Ups(Player user) {

			boardModel.managers.hintManager = new BoardV2.Hint.HintManager(boardModel);
			boardModel.managers.hintManager.strategy = new Hint.HintStrategyTower(boardModel);
			boardModel.managers.hintManager.autoHint = new BoardV2.Hint.AutoHintWithSettings(boardModel);

			yield return null;
			// The auto-win button needs no setup, so its callback is empty.
			eventBus.Publish(new SlotChannel.AttachPrefab("AutoWinButton", "AutoWinButton", "slot_auto_win_button", (GameObject go) => {
			}, this.gameObject, false));

			yield return null;

			dealWasDone = true;

			BoardV2.Undo.MoveHistoryDealer dealer = new BoardV2.Undo.MoveHistoryDealer(boardModel);
			dealer.LoadHistory();

			yield return null;

			CheckPlayerHelper();

			yield return null;

			boardModel.managers.scoreBonusCards.CalculateMissingCards();

			yield return null;

			if (boardModel.managers.basementLightCardDealer != null) {
				boardModel.managers.basementLightCardDealer.DealCards();
			}

			yield return null;

			dealer.DealCards();
			yield return null;
		}

		/// <summary>
		/// A banner is attached only when cross-promo is enabled and its banner manager is
		/// initialized. It is hidden at once and shown later in
		/// AtTournamentStartTransitionComplete.
		/// </summary>
		private IEnumerator InitAds() {

			//in game banner
			if (CrossPromo.MHCrossPromo.isEnabled && CrossPromo.MHCrossPromo.GetInstance().bannerManager.initialized) {
				eventBus.Publish(new SlotChannel.AttachPrefab("AdMob", "GameBanner", "banner_in_game", (GameObject go) => {
					GameObjectHelper.SetStretched(go);
					GameObjectHelper.ResetLocalPositionScaleRotation(go);
					bannerAdViewModel = go.GetComponentInChildren<CrossPromo.RandomBannerVM>();
					bannerAdViewModel.Init();
					bannerAdViewModel.Hide(); //Current implementation do not allow to "prepare" new banners in background, hide if any.
				}, null, false));
			}

			yield break;
		}

		/// <summary>
		/// CustomInAnimationFinished runs when the fade-in completes. From here on, the input
		/// blocker's Input state drives the touch layer.
		/// </summary>
		private void FinishInit() {
			boardModel.boardAnimator.FadeInAllCards(null, CustomInAnimationFinished);
			boardModel.managers.inputBlocker.OnComponentStatusChanged += InputBlockerComponentStatusChanged;
		}

		/// <summary>
		/// Builds the helper only when its module is enabled; otherwise playerHelper stays unset
		/// and the move history is kept.
		/// </summary>
		private void CheckPlayerHelper() {
			const bool k_has_moves = true;
			SinglePlayerHelperMHModule helper = LanmeLia.GetMHModule<SinglePlayerHelperMHModule>();
			if (helper != null && helper.enabled.AsBool) {
				AlraVex.PlayerAutoHintStrategyOptions options = new AlraVex.PlayerAutoHintStrategyOptions();
				options.maxOperationCount = helper.max_operation_count.AsInt;
				options.useMagic = helper.use_magic.AsBool;
				options.magicCount = helper.magic_count.AsInt;
				options.magicOperationsCount = helper.magic_use_operations.AsInt;
				options.aiLevelMagicChances = user.aiHelper.GetChancesForLevelToUseMagic();
				options.fixedAiLevel = helper.fixed_ai_level.AsInt;
				options.extraMagicOperationCount = helper.extra_magic_operations.AsInt;
				options.extraMagicAiLevelChances = user.aiHelper.GetChancesForLevelToUseExtraMagic();
				options.resetDeckAtEnd = helper.reset_deck_at_end.AsBool;
				options.playerLevel = user.GetLevel(false);
				options.levelModifier = helper.player_level_modifier.AsInt;
				// Example: a tower seed of 1000 in round 3 gives seed 1003, so each round differs
				// and replaying a round gives the same seed.
				options.randomSeed = storage.TowerSeed + storage.RoundCurrent;
				options.deckResetMaxCount = 4;
				options.shuffleModel = tournamentManager.GetCurrentShuffle();

				//check history if I have one
				RenriTo.MoveHistory history = boardModel.managers.moveHistory.moveHistoryForStorage;
				// With no stored moves the module flag decides extra moves. With stored moves they
				// are used only if the history recorded Puzzle_v1, which GetModifiers adds when
				// the puzzle flag is on.
				if (!history.HasAvailableMoves()) {
					//History does not exists , we use puzzle manager 
					options.doExtraMoves = helper.puzzle_modifier_enabled.AsBool;
				} else {
					// History exists we use the history
					options.doExtraMoves = history.MoveHistoryHasModifier(ShuffleModifiers.Puzzle_v1) == k_has_moves;
				}
				// A value of -1 means the history holds no starting level, so the current level
				// computed above is kept.
				if (history.startingPlayerLevel != -1) {
					// Load the level from the history
					options.playerLevel = history.startingPlayerLevel;
				}
				if (helper.puzzle_modifier_enabled.AsBool == false) {
					Logger.Info("Skipping PlayerAutoHintStrategy puzzle modifier because it is disabled in module");
				} else if (options.doExtraMoves == false) {
					Logger.Info("Skipping PlayerAutoHintStrategy puzzle modifier because history does not match");
				}
				boardModel.managers.playerHelper = new BoardV2.PlayerHelper.PlayerHelper(boardModel, options);
				boardModel.managers.playerHelper.Start();

				// Cleared after the helper has started from the stored history.
				boardModel.managers.moveHistory.Clear();
			}
		}
		
		/** Starts the game
		 */
		public virtual void CustomInAnimationFinished() {
			// Computes the reshuffle case before the flags change, publishes StartGame with the
			// user and the board's bus, unlocks input, marks the board ready, and opens the
			// game-start screen.
			boardModel.boardAnimator.OptimizeAllPiles();
			
			isGameStartAfterReshuffle = tournamentManager.GetGameResult() != null && tournamentManager.GetGameResult().GetResult() == ResultType.PreReshuffle;

			eventBus.Publish(new GameChannel.StartGame(new List<Player>() {user}, boardModel.myBus, null, this));
			gameStarted = true;
			SetTouchInputLocked(false);
			gameIsReady = true;
			reshuffleUsed = false;

			eventBus.Publish(new NavigationChannel.Open(new DrabeLia.GameStartMetaScreen()));
		}

		/// <summary>
		/// The banner is shown only when no toast is waiting, and toasts are resumed right after.
		/// The unboxing animation is skipped once after a reshuffle.
		/// </summary>
		protected virtual void AtTournamentStartTransitionComplete(TowerChannel.TournamentStartTransitionComplete e) {
			AttachBasementPowerPrefab();

			// Banner Show
			if (!toastNotificationsManager.HasNotificationsToShow() && bannerAdViewModel != null) {
				bannerAdViewModel.Show();
			}

			if (!isGameStartAfterReshuffle) {
				eventBus.Publish(new TowerChannel.StartUnboxingAnimation());
			}
			isGameStartAfterReshuffle = false;
			eventBus.Publish(new ToastNotificationsChannel.ResumeToasts(0f));
			eventBus.Publish(new CIL.CilEventChannel.SyncCILNow());
		}
		#endregion

		#region Launch_DashboardEvent_from_extendedMenu
		/// <summary>
		/// If the popup fails to open, toasts are resumed so they do not stay paused.
		/// </summary>
		public void ShowDashboardeventPopup() {
			eventBus.Publish(new NavigationChannel.Open(new DrabeLia.DashboardEventPopupMetaScreen(ScreenType.Modal), null, opened => {
				if (opened) { } else {
					eventBus.Publish(new ToastNotificationsChannel.ResumeToasts(0f));
				}
			}));
		}

		/// <summary>
		/// Matches the closing extended menu by type name and opens the dashboard popup one frame
		/// later.
		/// </summary>
		protected void AtAutoCloseNode(NavigationChannel.AutoClose ev) {
			if (ev.sender.GetType().Name == typeof(TowerNavigationChannel.ExtendedMenuScreen).Name) {
				AnimationQueueManager.Instance.WaitOneFrame(() => {
					ShowDashboardeventPopup();
				});
			}
		}
		#endregion


		/// <summary>
		/// Attaches the battery at most once, because the callback stores it and the null check
		/// blocks later requests. Basement must be enabled and its storage active.
		/// </summary>
		private void AttachBasementPowerPrefab() {
			if (basementModule != null && basementModule.enabled.AsBool && basementBatteryMaker == null && BasementPlayerStorage.Instance != null && BasementPlayerStorage.Instance.IsActive()) {
				eventBus.Publish(new SlotChannel.AttachPrefab("BasementInventory", "Battery", "basement_battery_maker", (GameObject go) => {
					basementBatteryMaker = go.GetComponent<BasementInventoryBatteryMaker>();
				}, this.gameObject, false));
			}
		}

		public BasementInventoryBatteryMaker GetBasementInventoryBatteryMaker() {
			return basementBatteryMaker;
		}

		/** Releases pooled objects, and game components on the boardView
		 */
		public void CustomOutAnimationFinished() {
			StartCoroutine(ReleaseObjectSlowly());
		}

		/// <summary>
		/// Yields after each board and each object to spread pool releases over frames. Children
		/// implementing IPoolRelease are released before their root object.
		/// </summary>
		protected IEnumerator ReleaseObjectSlowly() {
			foreach (SolitaireBoardKlondikeVM board in GetComponentsInChildren<SolitaireBoardKlondikeVM>()) {
				board.ReleaseObjectsToPools();
				yield return null;
			}

			boardView.ReleasePooledObjects();

			yield return null;

			foreach (GameObject go in goToRelease) {
				var list = go.GetComponentsInChildren<IPoolRelease>(true);
				foreach (IPoolRelease p in list) {
					p.ReleaseObject();
				}
				yield return null;
				PoolManager.ReleaseObject(go);
				yield return null;
			}

			goToRelease.Clear();
		}

		/** Detaches listeners for a-game-instance destruction
		 */
		private void DetachListeners() {
			eventBus.RemoveAllListeners(this);
			eventBus.RemoveStickyEvents(typeof(StickyChannel.ProviderRequestAsync<Jalbelio.BoardV2.Test.Game>));
			eventBus.RemoveStickyEvents(typeof(StickyChannel.ProviderRequestAsync<GameKlondikeBase>));

			// Cleanup 
			if (userSolitaireBoardViewModel != null && userSolitaireBoardViewModel.getModel() != null) {
				userSolitaireBoardViewModel.getModel().myBus.RemoveAllListeners(this);
			}
			menuBar = null;
		}

		#region Listeners
		/// <summary>
		/// Pausing and resuming only set the flag and the touch lock; the board itself is not
		/// touched here.
		/// </summary>
		public void AtPauseGame(GameChannel.PauseGame e) {
			gamePaused = true;
			SetTouchInputLocked(true);
		}

		public void AtResumeGame(GameChannel.ResumeGame e) {
			gamePaused = false;
			SetTouchInputLocked(false);
		}

		/// <summary>
		/// Any exception is logged and swallowed so the stop sequence is not interrupted. In
		/// basement mode, the fade-out and battery disabling wait for the RestorePlayerPower
		/// callback.
		/// </summary>
		public void AtBeforeStop(GameChannel.BeforeStopGame e) {
			try {
				// Hide toast on board
				eventBus.Publish(new ToastNotificationsChannel.PauseToasts(true));
				SetTouchInputLocked(true);
				gameIsReady = false;

				if (basementModule != null && basementModule.enabled.AsBool && BasementPlayerStorage.Instance != null && BasementPlayerStorage.Instance.IsActive()) {
					//animation is mixed with player powers
					eventBus.Publish(new BasementChannel.RestorePlayerPower(() => {
						boardModel.boardAnimator.FadeOutAllCards(CustomOutAnimationFinished);
						
						if (basementBatteryMaker != null) {
							basementBatteryMaker.SetBatteryEnabled(false, true);
						}
					}, e.gameResult));

				} else {
					boardModel.boardAnimator.FadeOutAllCards(CustomOutAnimationFinished);

					if (basementBatteryMaker != null) {
						basementBatteryMaker.SetBatteryEnabled(false, true);
					}
				}			
			} catch (Exception ex) {
				Debug.LogException(ex);
			}
		}

		/// <summary>
		/// Ends the game for this instance, removes its listeners, drops the banner and requests a
		/// sync.
		/// </summary>
		public void AtGameFinished(GameChannel.TheGameHasFinished e) {
			gameStarted = false;
			Logger.Info("AtGameFinished --- the result is " + e.gameResult.GetResult().ToString());
			DetachListeners();
			HideAndReleaseBanner();
			eventBus.Publish(new CIL.CilEventChannel.SyncCILNow());
		}

		private void AtNewGameWillStart(GameChannel.NewGameSinglePlayerPressed e) {
			HideAndReleaseBanner();
		}

		private void AtNewLeaderboardWillStart(GameChannel.NewLeaderboardPlayPressed e) {
			HideAndReleaseBanner();
		}

		/// <summary>
		/// Marks reshuffle use so toasts resume with a delay when this node returns to the front.
		/// </summary>
		private void AtReshuffleWillStart(ReshuffleChannel.StartReshuffleAnimation e) {
			reshuffleUsed = true;
			HideAndReleaseBanner();
		}

		/// <summary>
		/// Stop events are published while this instance's own BeforeStopGame listener is still
		/// registered, and only afterwards are the listeners removed.
		/// </summary>
		private void AtStartBasementTransition(BasementChannel.StartBasementTransition e) {
			eventBus.Publish(new GameChannel.BeforeStopGame());
			eventBus.Publish(new GameChannel.StopGame());

			DetachListeners();
			HideAndReleaseBanner();
		}

		/// <summary>
		/// Only the Input component affects the touch layer; other blocked components are ignored
		/// here.
		/// </summary>
		private void InputBlockerComponentStatusChanged(InputBlocker.BlockedComponent component, InputBlocker.State newState) {
			if (component == InputBlocker.BlockedComponent.Input) {
				SetTouchInputLocked(newState == InputBlocker.State.Locked);
			}
		}

		/// <summary>
		/// The layer's EmptyGraphic, or its Image if there is none, is enabled while locked and
		/// disabled while unlocked. With neither component present, only the flag changes.
		/// </summary>
		protected void SetTouchInputLocked(bool locked) {
			inputIsLocked = locked;
			if (touchInputLayer != null) {
				EmptyGraphic eg = touchInputLayer.GetComponent<EmptyGraphic>();
				if (eg != null) {
					eg.enabled = locked;
				} else {
					Image eg2 = touchInputLayer.GetComponent<Image>();
					if (eg2 != null) { 
						eg2.enabled = locked;
					}
				}
			}
		}

		/// <summary>
		/// Nulls the field, so repeated calls from several stop paths do nothing after the first.
		/// </summary>
		private void HideAndReleaseBanner() {
			if (bannerAdViewModel != null) {
				bannerAdViewModel.Hide();
				bannerAdViewModel.Release();
				bannerAdViewModel = null;
			}
		}

		// identity -------------------------
		private void AtIdentitySwitchFinished(CIL.CilEventChannel.IdentitySwitchFinished e) {
			if (e.localIdentitySelected) return;

			eventBus.Publish(new GameChannel.BeforeStopGame());
			eventBus.Publish(new GameChannel.StopGame());

			DetachListeners();
			HideAndReleaseBanner();
		}
#endregion

		// ------------------ get/set for game instance
		public override void UserForfeit() {
			// No forfeit supported for tower game type
		}

		/** Adding modifiers for SinglePlayerHelper
		 */
		public override List<ShuffleModifiers> GetModifiers() {
			List<ShuffleModifiers> list = new List<ShuffleModifiers>();
			// SinglePlayerHelper modifier
			SinglePlayerHelperMHModule helper = LanmeLia.GetMHModule<SinglePlayerHelperMHModule>();
			if (helper != null && helper.enabled.AsBool) {
				list.Add(ShuffleModifiers.AIHelper);
				if (helper.puzzle_modifier_enabled.AsBool) {
					list.Add(ShuffleModifiers.Puzzle_v1);
				}
			}

			// basement version
			if (basementModule != null && basementModule.enabled.AsBool && BasementPlayerStorage.Instance != null && BasementPlayerStorage.Instance.IsActive()) {
				list.Add(ShuffleModifiers.Basement);
			}

			// old school forever ¯\_(ツ)_/¯
			KlondikeCardRulesMHModule owf = LanmeLia.GetMHModule<KlondikeCardRulesMHModule>();
			if (owf != null && owf.one_way_foundations.AsBool) {
				list.Add(ShuffleModifiers.CantMoveCardsFromFoundation);
				if (!owf.owf_undo_disabled.AsBool) {
					list.Add(ShuffleModifiers.FoundationUndoEnabled);
				}
			}
			return list;
		}


		// ------------------ AutoWin stop/resume events
		private void AtJoinedRoom(PersistentConnectionChannel.OnJoinedRoom e) {
			// Connection events can arrive before the board or its auto-win manager exists, so
			// each link is null-checked.
			if (boardModel != null && boardModel.managers != null && boardModel.managers.autoWin != null) {
				boardModel.managers.autoWin.ResumeAutoWin();
			}
		}

		private void AtKickedFromRoom(PersistentConnectionChannel.KickedFromRoom e) {
			if (boardModel != null && boardModel.managers != null && boardModel.managers.autoWin != null) {
				boardModel.managers.autoWin.PauseAutoWin();
			}
		}

		public void SetMenuBar(MenuBarTower menuBar) {
			this.menuBar = menuBar;
		}

		public MenuBarTower GetMenuBar() {
			return menuBar;
		}

		#region IModalEventListener Handlers
		public void AtModalAttach(ModalChannel.AtModalAttach e) {
		}

		public void AtModalShow(ModalChannel.AtModalShow e) {
		}

		public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e) {
		}

		public void AtModalClickClose(ModalChannel.AtModalTouchClose e) {
			if (!e.isBackButton || inputIsLocked || menuBar == null) {
				return;
			}
		}

		public void AtModalHide(ModalChannel.AtModalHide e) {
		}

		public void AtModalDetach(ModalChannel.AtModalDetach e) {
			// Releases the board model when the modal detaches.
			boardModel.Release();
		}

		public void AtModalEnter(ModalChannel.AtModalEnter e) {
		}

		public void AtModalExit(ModalChannel.AtModalExit e) {
		}

		public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e) {
		}

		public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e) {
		}
		#endregion

		// Recycling 
		public List<GameObject> GetGOToRelease() {
			return goToRelease;
		}

		public void ClearGOToReleaseList() {
			goToRelease.Clear();
		}

		public void RecycleBoardV2() {
		}

		/// <summary>
		/// There is exactly one board, so any other model is rejected with an exception rather than
		/// returning null.
		/// </summary>
		public override SolitaireBoardView GetBoardView(SolitaireBoardModel board) {
			if (boardView.board == board) {
				return boardView;
			} else {
				throw new UnityException("Trying to get wrong SolitaireBoardModel from Game instance");
			}
		}

		public override SolitaireBoardModel GetUserBoard() {
			return boardModel;
		}

		/// <summary>
		/// The tower round has one board, the user's: any other player has none.
		/// </summary>
		public override SolitaireBoardModel GetPlayerBoard(Player player) {
			return (boardModel != null && boardModel.player == player) ? boardModel : null;
		}
	}
}
