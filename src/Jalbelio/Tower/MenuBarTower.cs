/*
 * Puts the tower menu bar on screen and drives it: the score, multiplier, undo, magic, reshuffle
 * and menu buttons around a solitaire board, plus the tower background animations between games.
 * Start requests every slot prefab through SlotChannel.AttachPrefab and subscribes to game,
 * basement, tower and identity events. When the board reports it is ready, Init stores the board
 * model and AfterInit binds the score views and power-ups, then plays the entry animations.
 * AtResume, AtStartTournamentEndTransition and the hall-of-fame reset flags together choose which
 * curtain animation runs and which meta screen opens between games.
 */
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.BoardV2;
using Jalbelio.BoardV2.Score;
using Jalbelio.CIL;
using Jalbelio.DashboardEvents;
using Jalbelio.Events;
using Jalbelio.Framework.FTUE;
using Jalbelio.Navigation;
using Jalbelio.Reshuffle;
using Jalbelio.Tower;
using Jalbelio.Tower.Basement;
using Jalbelio.ToastNotifications;
using AlraVex;
using UnityEngine;
using UnityEngine.UI;
using TowerNavigationChannel = Jalbelio.Tower.TowerNavigationChannel;
using SolitaireBoardModel = Jalbelio.BoardV2.SolitaireBoardModel;
using ScoreView = Jalbelio.BoardV2.Score.ScoreView;

namespace Jalbelio.Tower
{
    public partial class MenuBarTower : LanmeLia {
        // ------------------------------------------------------
        // references
        // ------------------------------------------------------
        protected SolitaireBoardModel boardV2;
        protected IEventBus boardBus;
        protected BaseTournamentManager tournamentManager;
        protected IEndGameResult lastGameResult;
        protected BasementMHModule basementModule;
        protected BasementPlayerStorage basementStorage;
        protected BasementTransitionManager basementTransitionManager;
        protected IFtueStorage towerFtueStorage;
        public Button newGameContextMenuToggle;
        public GameTowerBackgroundAnimations backgroundAnimations;
        public Image towerOverlay;
        public bool hasButtonAnimations;
        public GameObject toastNotificationsHolder;

        /// <summary>
        /// Parent the magic button had before it was reparented, so MoveMagicButtonToMenuBar and
        /// MoveMagicButtonBack can put it back.
        /// </summary>
        private Transform magicButtonOriginalParent;
        public bool moveMagicButtonToAnimationLayer;

        /// <summary>
        /// The slot-spawned objects below stay null until their AttachPrefab callbacks assign them,
        /// and the Add methods use that null to skip prefabs already attached.
        /// </summary>
        protected GameObject boardScore;
        protected GameObject multiplierView;
        protected GameObject undoButton;
        protected GameObject magicButton;
        protected GameObject reshuffleButton;
        protected GameObject reshuffleAnimationContainer;
        protected Transform canvasLayer;
        protected ThrottleCallback newGameButtonThrottle;
        protected ExtendedMenuButton extendedMenuButton;
        protected IMenuBarTowerInputManager menuBarInputManager;
        protected ScoreView scoreView;
        /// <summary>
        /// Set when a floor-number reset arrives while a game runs, or when AtResume promotes
        /// hofResetOutsideGame. It makes AtStartTournamentEndTransition play the down animation and
        /// makes AtResume restart the default tower animation.
        /// </summary>
        protected bool hofResetDuringGame;
        /// <summary>
        /// Set when the reset arrives with no game running. The next AtResume turns it into
        /// hofResetDuringGame, so it takes effect at the end of the following game.
        /// </summary>
        protected bool hofResetOutsideGame;

        private void Start()
        {
            // Base start-up runs first, before the input manager lookup and the event
            // subscriptions below.
            base.Start();
            
            menuBarInputManager = GetComponent<IMenuBarTowerInputManager>();
            AddToggleCallbacks();

            // Always disable at start
            towerOverlay.gameObject.SetActive(false);

            // Basement storage and transition manager are looked up only when the module exists
            // and is enabled. Otherwise they stay null, and IsBasementEventValid returns false
            // from then on.
            basementModule = GetMHModule<BasementMHModule>();
            if(basementModule != null && basementModule.enabled.AsBool) {
                basementStorage = BasementPlayerStorage.Instance;
                basementTransitionManager = BasementTransitionManager.Instance;
            }
            
            
            this.eventBus.AddListener<GameChannel.BeforeStopGame>(this, this.AtBeforeStopGame);
            this.eventBus.AddListener<GameChannel.StartGame>(this, this.AtStartGame);
            
            // Provider requests hand over the shared FTUE storage and tournament manager through
            // these callbacks rather than by direct lookup.
            this.eventBus.AddListener<StickyChannel.ProviderRequestAsync<IFtueStorage>> (this, (e) => {
                towerFtueStorage = e.instance;
            });

            this.eventBus.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this,
                (ev) => { tournamentManager = ev.instance; });
            this.eventBus.AddListener<BasementChannel.UpdatePowerVisually>(this, (e) => {
                SetBasementTowerOverlay();
            });
            this.eventBus.AddListener<BasementChannel.LightCardObjectAnimationEnd>(this, (e) => {
                SetBasementTowerOverlay();
            });
            this.eventBus.AddListener<DashboardEventsChannel.SetTowerOverlayForEvent>(this, this.SetEventTowerOverlay);

            
            // The cast needs the input-manager component to be MenuBarTowerInputManagerBoardV2;
            // any other implementation throws InvalidCastException here.
            this.eventBus.AddListener<BoardV2Channel.BoardReadyAfterInitPlayer>(this, (e) => {
                Init(e.boardModel);
                var mibInputManager =  (MenuBarTowerInputManagerBoardV2)menuBarInputManager;
                mibInputManager.Init(e.boardModel);
            });
            
            // Prefabs are requested before any board exists, so Init can later bind them to the
            // board model.
            AttachAllPrefabs();
            Jalbelio.Events.EventBus.Instance.AddListener<TowerChannel.ElevatorUpFinished>(this, this.AtElevatorUpFinished);
            this.backgroundAnimations.SetDownSize();
            // At first show the tower is set to its down size, and the game meta screen opens only
            // once the default animation calls back.
            this.backgroundAnimations.StartDefaultAnimation(() => {
                EventBus.Instance.Publish<Navigation.NavigationChannel.Open>(new NavigationChannel.Open(new TowerNavigationChannel.TowerGameMetaScreen()));
            });
            // New-game taps go through this throttle rather than opening the shop meta screen
            // directly, with a throttle time of 0.5.
            newGameButtonThrottle = new ThrottleCallback(()=>{
                // Show metagame confirmation
                eventBus.Publish<Navigation.NavigationChannel.Open>(new NavigationChannel.Open(new AlraVex.DrabeLia.NewGameShopMetaScreen()));
            },"NewGameThrottle");
            newGameButtonThrottle.throttleTime = 0.5f;
            Jalbelio.Events.EventBus.Instance.AddListener<CilEventChannel.IdentitySwitchFinished>(this, this.AtIdentitySwitchFinished);
            Jalbelio.Events.EventBus.Instance.AddListener<BasementChannel.StartBasementTransition>(this, this.AtStartBasementTransition);
            Jalbelio.Events.EventBus.Instance.AddListener<BasementChannel.UpdatePowerFromCharger>(this, e => StartBasementBatteryChargeAnimation());
            Jalbelio.Events.EventBus.Instance.AddListener<ReshuffleChannel.StartReshuffleAnimation>(this, (e) => this.StartReshuffleAnimation(e.animationContainer));
            Jalbelio.Events.EventBus.Instance.AddListener<TowerChannel.FloorNumberChangedAfterHOFReset>(this, AtHOFReset);
            Jalbelio.Events.EventBus.Instance.AddListener<TowerChannel.StartTournamentEndTransition>(this, AtStartTournamentEndTransition);
        }

        /// <summary>
        /// Called when the tower screen comes back after a game. It reads the last result and picks
        /// the transition: restart the default animation, open the meta screen directly, or ride
        /// the elevator up to the next floor.
        /// </summary>
        public void AtResume() {
            // If no tournament manager has arrived yet, the provider listener is registered again.
            // If that does not set the field right away, the following check throws.
            if (tournamentManager == null) {
                Jalbelio.Events.EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this,
                    (ev) => { tournamentManager = ev.instance; });
            }
            if (tournamentManager == null) {
                throw new UnityException("Menu bar started without tournament manager!");
            }

            lastGameResult = tournamentManager.GetGameResult();

            if (hofResetDuringGame) {
                // The condition holds for a null result or any result other than PreReshuffle. A
                // pending reset is then consumed and the default tower animation restarts,
                // skipping the win path below.
                if (lastGameResult != null && (lastGameResult.GetResult() != ResultType.PreReshuffle) || lastGameResult == null) {
                    hofResetDuringGame = false;
                    this.backgroundAnimations.SetDownSize();
                    this.backgroundAnimations.StartDefaultAnimation(() => {
                        EventBus.Instance.Publish<Navigation.NavigationChannel.Open>(new NavigationChannel.Open(new TowerNavigationChannel.TowerGameMetaScreen()));
                    });
                    return;
                }
            }

            // A reset that happened outside a game becomes a during-game reset, so it is handled
            // at the end of the next game.
            if (hofResetOutsideGame) {
                hofResetOutsideGame = false;
                hofResetDuringGame = true;
            }

            // A missing result or any loss returns to the default tower animation. PreReshuffle
            // opens the meta screen with no animation. Any other result, such as a win, goes to
            // the next floor.
            if (lastGameResult == null || lastGameResult.IsAnyLose()) {
                this.backgroundAnimations.SetDownSize();
                this.backgroundAnimations.StartDefaultAnimation(() =>
                {
                    EventBus.Instance.Publish<Navigation.NavigationChannel.Open>(new NavigationChannel.Open(new TowerNavigationChannel.TowerGameMetaScreen()));
                });
            } else if (lastGameResult.GetResult() == ResultType.PreReshuffle) {
                EventBus.Instance.Publish<Navigation.NavigationChannel.Open>(new NavigationChannel.Open(new TowerNavigationChannel.TowerGameMetaScreen()));
            } else {
                ShowNextFloorCurtainUpAnimationFinished();
            }
        }

        /// <summary>
        /// True only when basement storage exists and is active and the transition into the
        /// basement has completed. It chooses between basement and normal prefabs and gates the
        /// basement overlay.
        /// </summary>
        private bool IsBasementEventValid() {
            if (basementStorage != null && basementStorage.IsActive() && basementTransitionManager != null && basementTransitionManager.IsTransitionToBasementComplete()) {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// The colour is always applied, but the overlay is shown or hidden only when the event
        /// sets setColor.
        /// </summary>
        private void SetEventTowerOverlay(DashboardEventsChannel.SetTowerOverlayForEvent e) {
            towerOverlay.color = e.color;
            if(e.setColor) towerOverlay.gameObject.SetActive(e.enabled);
        }

        /// <summary>
        /// Darkens the tower by how much basement power is missing. The overlay is hidden unless
        /// the basement is valid, FTUE storage is present and its "basement" step is at least 1.
        /// </summary>
        private void SetBasementTowerOverlay() {
            if(!IsBasementEventValid() || towerFtueStorage == null || towerFtueStorage.GetStepFor("basement") < 1) {
                towerOverlay.gameObject.SetActive(false);
            }
            else {
                var power = basementStorage.GetPowerPercentage();
                // Power 30 gives 100 - 30 = 70, used as the alpha byte, a faint tint out of 255.
                // Power of 100 or more is clamped to 0, giving a transparent overlay.
                var darkenPercentage = Mathf.Max(0, 100f - power);
                towerOverlay.color = new Color32(19, 7, 1, (byte) darkenPercentage);
                towerOverlay.gameObject.SetActive(true);
            }
        }
        
        /// <summary>
        /// Requests every menu-bar prefab, choosing basement or normal score containers, then hands
        /// the buttons to the input manager.
        /// </summary>
        private void AttachAllPrefabs()
        {
            if (IsBasementEventValid()) {
                AddBasementScore();

                SetBasementTowerOverlay();
            }
            else  {
                AddScore();
            }
            AddPowerUps();
            AddOtherButtons();

            SetMenuBarInputManager();
        }
        
        /// <summary>
        /// Uses the same two slots as AddScore but with basement containers, so the multiplier slot
        /// holds a ScoreText prefab here instead of TowerMultiplierView.
        /// </summary>
        private void AddBasementScore() {
            if (boardScore == null) {
                EventBus.Instance.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab("ScoreText", "BasementOldScoreTextContainer", "slot_text_score_area",
                    go => boardScore = go, searchInParent: gameObject));
            }

            if(multiplierView == null) {
                EventBus.Instance.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab("ScoreText", "BasementScoreTextContainer", "slot_multiplier_area",
                    go => multiplierView = go, searchInParent: gameObject));
            }
        }
        
        private void AddScore()
        {
            if (boardScore == null)
            {
                EventBus.Instance.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab("ScoreText", "ScoreTextContainer", "slot_text_score_area",
                    go => boardScore = go, searchInParent: gameObject));
            }

            if(multiplierView == null) {
                EventBus.Instance.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab("TowerMultiplierView", "MultiplierContainer", "slot_multiplier_area",
                    go => multiplierView = go, searchInParent: gameObject));
            }
        }
        

        /// <summary>
        /// Binds the score views to the board model, re-requesting prefabs when either score object
        /// is still null.
        /// </summary>
        private void InitScore() {
            if (boardScore == null || multiplierView == null) {
                AttachAllPrefabs();
            }
            scoreView = boardScore.GetComponent<ScoreView>();
            if (scoreView != null)
            {
                scoreView.AttachToBoardBus(this.boardV2);
            }
            // In basement mode the multiplier slot also holds a ScoreView. It is bound as well,
            // and it replaces scoreView, so GetScoreView returns the multiplier one.
            if (IsBasementEventValid()) {
                scoreView = multiplierView.GetComponent<ScoreView>();
                if (scoreView != null) {
                    scoreView.AttachToBoardBus(this.boardV2);
                }
            }
        }

        public ScoreView GetScoreView() {
            return scoreView;
        }

        /// <summary>
        /// Virtual so derived menu bars can attach other power-up sets. Each button is requested
        /// only if its field is still null.
        /// </summary>
        protected virtual void AddPowerUps()
        {
           if (undoButton == null)
           {
               eventBus.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab("UndoButton", "UndoButton", "board_powerup_undo",
                    go => undoButton = go, searchInParent: gameObject));
           }

            if (magicButton == null)
            {
                eventBus.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab("MagicButton", "MagicButton", "board_magic_button",
                    go => magicButton = go, searchInParent: gameObject));
            }
            
            if (reshuffleButton == null)
            {
                eventBus.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab("ReshuffleButton", "ReshuffleButton", "board_powerup_reshuffle",
                    go => {
                        reshuffleButton = go;
                        reshuffleButton.GetComponent<ReshuffleButton>().Init();
                    }, searchInParent: gameObject));
            }
        }
        
        /// <summary>
        /// Runs once a board model is known: undo and magic are bound to that board, and the
        /// reshuffle button's global listeners are reset for the new game.
        /// </summary>
        protected virtual void InitPowerUps()
        {
            GameKlondikeBase.InitComponents(undoButton, boardV2);
            GameKlondikeBase.InitComponents(magicButton, boardV2);
            reshuffleButton.gameObject.GetComponentInChildren<ReshuffleButton>().ResetGlobalListeners();
        }

        private void AddOtherButtons() {
            if (extendedMenuButton == null)
            {
                EventBus.Instance.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab("MenuModal", "MenuModalButton", "slot_menubar_menu_button", 
                    go =>
                    {
                        extendedMenuButton = go.GetComponentInChildren<ExtendedMenuButton>();
                        extendedMenuButton.Init();
                    }, searchInParent: gameObject));
            }
        }
        

        /// <summary>
        /// Dereferences the toggle and the extended menu button, so both must already be set when
        /// this runs.
        /// </summary>
        protected virtual void SetMenuBarInputManager()
        {
            menuBarInputManager.SetButtons(magicButton, undoButton, reshuffleButton, newGameContextMenuToggle.gameObject,
                extendedMenuButton.gameObject);
        }
        
        /// <summary>
        /// Entry point from BoardReadyAfterInitPlayer. The board bus is kept so OnDestroy can
        /// remove this object's listeners from it.
        /// </summary>
        private void Init(SolitaireBoardModel boardV2) {
            this.boardV2 = boardV2;
            this.boardBus = boardV2.myBus;
            AfterInit();
        }

        /// <summary>
        /// Order matters: score and power-ups are bound to the board before the entry animations
        /// play on those same objects.
        /// </summary>
        private void AfterInit() {
            InitScore();
            InitPowerUps();
            CaptureToastNotifications();

            //The animation might not be played
            if (lastGameResult != null && lastGameResult.GetResult() == ResultType.PreReshuffle) {
            }
            else {
                DoInAnimations();
            }
        }

        /// <summary>
        /// With no toggle assigned, no click handler is added. Any exception raised while adding
        /// one is logged, so Start carries on.
        /// </summary>
        private void AddToggleCallbacks() {
            try {
                if (newGameContextMenuToggle == null) {
                    return;
                }
                
                newGameContextMenuToggle.onClick.AddListener(OpenNewGameMenu);
            }
            catch (System.Exception e) {
                Debug.LogException(e);
            }
        }

        private void OpenNewGameMenu()
        {
            newGameButtonThrottle.Trigger();
        }


        /// <summary>
        /// At the end of a tournament game, plays the curtain that fits the result and announces
        /// TowerCourtainEndGameAnimationFinished. If no tournament manager or result is available,
        /// nothing is published.
        /// </summary>
        private void AtStartTournamentEndTransition(TowerChannel.StartTournamentEndTransition e) {
            IEndGameResult currentGameResult = null;
            if(tournamentManager != null) {
                currentGameResult = tournamentManager.GetGameResult();
            }

                if (currentGameResult != null) {
                    // Checks run in this order. A pending reset on a non-PreReshuffle result goes
                    // down and is flagged true. PreReshuffle publishes at once with no animation.
                    // A win builds the last floor and goes up. Anything else goes down.
                    if (currentGameResult.GetResult() != ResultType.PreReshuffle && hofResetDuringGame) {
                        this.backgroundAnimations.StartDownAnimation(() =>
                        {
                            EventBus.Instance.Publish<TowerChannel.TowerCourtainEndGameAnimationFinished>(new TowerChannel.TowerCourtainEndGameAnimationFinished(currentGameResult, true));
                        });
                    }
                    else if(currentGameResult.GetResult() == ResultType.PreReshuffle) {
                        EventBus.Instance.Publish<TowerChannel.TowerCourtainEndGameAnimationFinished>(new TowerChannel.TowerCourtainEndGameAnimationFinished(currentGameResult, false));
                    }
                    else if (currentGameResult.IsAnyWin())
                    {
                        Jalbelio.Events.EventBus.Instance.Publish<TowerChannel.BuildLastFloor>(new TowerChannel.BuildLastFloor());
                        this.backgroundAnimations.StartUpAnimation(() =>
                        {
                            EventBus.Instance.Publish<TowerChannel.TowerCourtainEndGameAnimationFinished>(new TowerChannel.TowerCourtainEndGameAnimationFinished(currentGameResult, false));
                        });
                        
                    }
                    else
                    {
                        this.backgroundAnimations.StartDownAnimation(() =>
                        {
                            EventBus.Instance.Publish<TowerChannel.TowerCourtainEndGameAnimationFinished>(new TowerChannel.TowerCourtainEndGameAnimationFinished(currentGameResult, false));

                        });
                    }
                }
        }

        /// <summary>
        /// A running game gets this menu bar registered with it. The cast needs the game instance
        /// to be GameTowerBoardV2.
        /// </summary>
        private void AtStartGame(GameChannel.StartGame e) {
            if(GameKlondikeBase.Instance != null) {
                var tower = (GameTowerBoardV2) GameKlondikeBase.Instance;
                tower.SetMenuBar(this);
            }
            // The overlay is refreshed and any pending battery charge plays, then the magic button
            // moves into the game layer if configured.
            SetBasementTowerOverlay();
            StartBasementBatteryChargeAnimation();
                
            MoveMagicButtonToGame();
        }

        /// <summary>
        /// The magic button is restored to the menu bar first, so the exit animations below run on
        /// it in its original parent.
        /// </summary>
        private void AtBeforeStopGame(GameChannel.BeforeStopGame e)
        {
            MoveMagicButtonToMenuBar();

            // The same test as in AtResume: a null result, or anything except PreReshuffle, plays
            // the exit animations and gives the toast view back.
            if (e.gameResult == null || (e.gameResult != null && e.gameResult.GetResult() != ResultType.PreReshuffle)) {
                DoOutAnimations();
            }
            
            if (e.gameResult == null || (e.gameResult != null && e.gameResult.GetResult() != ResultType.PreReshuffle)) {
                ReleaseToastNotifications();
            }
        }

        /// <summary>
        /// Listeners are removed from the local bus and, when a board was ever bound, from the
        /// board bus.
        /// </summary>
        private void OnDestroy() {
            eventBus.RemoveAllListeners(this);
            if(boardBus != null) boardBus.RemoveAllListeners(this);
        }

        /// <summary>
        /// Publishes StartElevatorUp and drops the tower. The flow continues in
        /// AtElevatorUpFinished when the elevator reports back.
        /// </summary>
        private void ShowNextFloorCurtainUpAnimationFinished()
        {
            EventBus.Instance.Publish<TowerChannel.StartElevatorUp>(new TowerChannel.StartElevatorUp());
            backgroundAnimations.StartTowerDownAnimation();
        }

        private void AtElevatorUpFinished(TowerChannel.ElevatorUpFinished e)
        {
            // Debug elevator rides finish without opening the meta screen or restarting the
            // default animation.
            if (!e.isDebug)
            {
                ShowNextFloorCurtainDownAnimationFinished();    
            }


        }

        private void ShowNextFloorCurtainDownAnimationFinished()
        {
            EventBus.Instance.Publish<Navigation.NavigationChannel.Open>(new NavigationChannel.Open(new TowerNavigationChannel.TowerGameMetaScreen()));
            backgroundAnimations.StartDefaultAnimation(null);
        }



        private void AtIdentitySwitchFinished(CilEventChannel.IdentitySwitchFinished e) {
            // Switching to a non-local identity ends the current game flow. Selecting the local
            // identity does nothing here.
            if(!e.localIdentitySelected) {
                DoEndGameFlow();
            }
        }

        private void AtStartBasementTransition(BasementChannel.StartBasementTransition e) {
            if (GameKlondikeBase.Instance.gameStarted) {
                DoEndGameFlow();
            }
        }

        /// <summary>
        /// Waits 1.5 before the down animation, then resets the navigation stack once it finishes.
        /// Any reshuffle animation container is destroyed immediately, not after the delay.
        /// </summary>
        private void DoEndGameFlow() {
            var sequence = DOTween.Sequence();
            sequence.AppendInterval(1.5f);
            sequence.AppendCallback(() => {
                backgroundAnimations.StartDownAnimation(() =>
                {
                    EventBus.Instance.Publish<Navigation.NavigationChannel.ResetStack>(new NavigationChannel.ResetStack());
                });
            });
            sequence.Play();
            AtReshuffleAnimtionFinished();
        }

        /// <summary>
        /// Moves the reshuffle animation onto the modal canvas so it draws above the menu bar. Its
        /// OUT event triggers the cleanup in AtReshuffleAnimtionFinished.
        /// </summary>
        private void StartReshuffleAnimation(GameObject container) {
            reshuffleAnimationContainer = container;
            
            canvasLayer = GetCanvasModal();
            // World position is kept during the reparent, then scale is reset to one and the
            // container becomes the last sibling so it renders on top.
            reshuffleAnimationContainer.transform.SetParent(canvasLayer, true);
            reshuffleAnimationContainer.transform.localScale = Vector3.one;
            reshuffleAnimationContainer.transform.SetAsLastSibling();
            reshuffleAnimationContainer.GetComponent<InOutAnimationCustomTrigger>().OUTEvent.AddListener(AtReshuffleAnimtionFinished);
            AnimationHelper.StartAllAnimationsInChildren(reshuffleAnimationContainer, "StartTransition");
        }

        private void StartBasementBatteryChargeAnimation() {
            // Runs only when the basement module is enabled and the power manager reports that the
            // battery can charge. The actual charge happens inside the prefab callback, after a
            // 0.1 delay.
            if (basementModule != null && basementModule.enabled.AsBool && BasementPowerManager.Instance != null && BasementPowerManager.Instance.CanChargeBattery(null)) {
                var sequence = DOTween.Sequence();
                sequence.AppendInterval(0.1f);
                sequence.AppendCallback(() => {
                    EventBus.Instance.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab("BasementInventory", "BatteryChargeAnimation", "basement_battery_charge_animation",
                        go =>
                        {
                            var batteryCharge = go.GetComponent<BasementInventoryBatteryCharge>();
                            // Power is regenerated just before the charge animation plays, and the
                            // animation object destroys itself when done.
                            BasementPowerManager.Instance.RegeneratePowerAfterWinOrReshuffle();
                            batteryCharge.Animate(() => { Destroy(go); });
                        }, searchInParent: gameObject));
                });
                sequence.Play();
            }
        }
        

        /// <summary>
        /// The listener is removed before Destroy so the container's OUT event no longer points at
        /// this object. Once Unity has destroyed it, the field compares equal to null, so later
        /// calls skip this block.
        /// </summary>
        private void AtReshuffleAnimtionFinished()
        {
            if (reshuffleAnimationContainer != null) {
                reshuffleAnimationContainer.GetComponent<InOutAnimationCustomTrigger>().OUTEvent
                    .RemoveListener(AtReshuffleAnimtionFinished);
                Destroy(reshuffleAnimationContainer);   
            }
        }

        /// <summary>
        /// Both flags are cleared first, so exactly one ends up set depending on whether a game is
        /// running when the reset arrives.
        /// </summary>
        private void AtHOFReset(TowerChannel.FloorNumberChangedAfterHOFReset e)
        {
            hofResetDuringGame = false;
            hofResetOutsideGame = false;
            if (GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.gameStarted)
            {
                hofResetDuringGame = true;
            }
            else
            {
                hofResetOutsideGame = true;
            }
        }
        
        
        
        private void DoInAnimations() {
            // The IN/OUT triggers are sent to the slot parents of the score and multiplier, not
            // the spawned objects themselves. Button animations run only when hasButtonAnimations
            // is set.
            AnimationHelper.StartAllAnimationsInChildren(boardScore.transform.parent.gameObject, "Score_IN");
            AnimationHelper.StartAllAnimationsInChildren(multiplierView.transform.parent.gameObject, "Multiplier_IN");
            if (hasButtonAnimations) {
                AnimationHelper.StartAllAnimationsInChildren(newGameContextMenuToggle.gameObject, "IN");
                AnimationHelper.StartAllAnimationsInChildren(extendedMenuButton.transform.parent.gameObject, "IN");
                AnimationHelper.StartAllAnimationsInChildren(magicButton.transform.parent.gameObject, "IN");
                AnimationHelper.StartAllAnimationsInChildren(undoButton.transform.parent.gameObject, "IN");
                if (reshuffleButton != null) {
                    AnimationHelper.StartAllAnimationsInChildren(reshuffleButton.transform.parent.gameObject, "IN");
                }
            }
        }

        private void DoOutAnimations() {
            AnimationHelper.StartAllAnimationsInChildren(boardScore.transform.parent.gameObject, "Score_OUT");
            AnimationHelper.StartAllAnimationsInChildren(multiplierView.transform.parent.gameObject, "Multiplier_OUT");
            if (hasButtonAnimations) {
                AnimationHelper.StartAllAnimationsInChildren(newGameContextMenuToggle.gameObject, "OUT");
                AnimationHelper.StartAllAnimationsInChildren(extendedMenuButton.transform.parent.gameObject, "OUT");
                AnimationHelper.StartAllAnimationsInChildren(magicButton.transform.parent.gameObject, "OUT");
                AnimationHelper.StartAllAnimationsInChildren(undoButton.transform.parent.gameObject, "OUT");
                if (reshuffleButton != null) {
                    AnimationHelper.StartAllAnimationsInChildren(reshuffleButton.transform.parent.gameObject, "OUT");
                }
            }
        }
        
        /// <summary>
        /// Asks the toast manager to move its view into the menu bar's holder.
        /// ReleaseToastNotifications passes null instead. Both do nothing when no holder is
        /// assigned.
        /// </summary>
        private void CaptureToastNotifications() {
            if (toastNotificationsHolder == null) {
                return;
            }
            
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<ToastNotificationsManager>>(this, e => e.instance.MoveToastView(toastNotificationsHolder));
        }

        private void ReleaseToastNotifications() {
            if (toastNotificationsHolder == null) {
                return;
            }
            
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<ToastNotificationsManager>>(this, e => e.instance.MoveToastView(null));
        }

        /// <summary>
        /// With moveMagicButtonToAnimationLayer set, the button is reparented into the user board's
        /// animation container for the game. Its old parent is kept for MoveMagicButtonToMenuBar.
        /// </summary>
        private void MoveMagicButtonToGame() {
            if (moveMagicButtonToAnimationLayer) {
                magicButtonOriginalParent = magicButton.transform.parent;
                var board = GameKlondikeBase.Instance.GetBoardView(GameKlondikeBase.Instance.GetUserBoard());
                var targetParent = board.animationContainer;
                magicButton.transform.SetParent(targetParent, true);
            }
        }
        
        private void MoveMagicButtonToMenuBar() {
            if (moveMagicButtonToAnimationLayer) {
                magicButton.transform.SetParent(magicButtonOriginalParent, true);
            }
        }

        /// <summary>
        /// Saves the current parent, overwriting any earlier saved one, then reparents while
        /// keeping world position. A null target leaves everything unchanged.
        /// </summary>
        public void MoveMagicButtonTo(Transform newParent) {
            if (newParent != null) {
                magicButtonOriginalParent = magicButton.transform.parent;
                magicButton.transform.SetParent(newParent, true);
            }
        }

        /// <summary>
        /// Returns the button to the last saved parent. Nothing happens if no parent was ever
        /// saved.
        /// </summary>
        public void MoveMagicButtonBack() {
            if (magicButtonOriginalParent != null) {
                magicButton.transform.SetParent(magicButtonOriginalParent, true);
            }
        }

        public GameObject GetMagicButton() {
            return magicButton;
        }
    }
}
