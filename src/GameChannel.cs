using Jalbelio.Events;
using System.Collections.Generic;

/// <summary>
/// Base type for game lifecycle messages. The event types nested inside it derive from GameChannel,
/// SolitaireChannel or GameEvent, so which base a nested type has decides which channel it is sent
/// as, not where it is declared.
/// </summary>
public class GameChannel : GameEvent
{
    /// <summary>
    /// Every nested event inherits this field, so a subclass of GameChannel reports "GameChannel"
    /// unless it sets its own value.
    /// </summary>
    public string channelName = "GameChannel";

    #region Events

    /// <summary>
    /// Event that is called when the board has been initialized and the players are loaded.
    /// </summary>
    public class BoardReadyAfterInitPlayer : SolitaireChannel
    {
        /* Data */
        public AlraVex.SolitaireBoardModel board;
        /// <summary>
        /// Null when the model-only constructor is used. Listeners must not count on it being set.
        /// </summary>
        public AlraVex.SolitaireBoardKlondikeVM boardViewModel;
        /// <summary>
        /// The string differs from the class name. Listeners that match on functionName must use
        /// this value, not the type name.
        /// </summary>
        public string functionName = "BoardReadyPreTest";

        /* Constructor */
        public BoardReadyAfterInitPlayer(AlraVex.SolitaireBoardModel board)
        {
            this.board = board;
        }
        /// <summary>
        /// Builds the event from a view model. board is taken from it so that listeners reading
        /// board get data from either constructor.
        /// </summary>
        public BoardReadyAfterInitPlayer(AlraVex.SolitaireBoardKlondikeVM boardViewModel)
        {
            this.boardViewModel = boardViewModel;
            // A null view model leaves both board and boardViewModel null instead of throwing.
            if (boardViewModel != null)
            {
                this.board = this.boardViewModel.getModel();
            }
        }
    }

    /// <summary>
    /// Unlike BoardReadyAfterInitPlayer, this type carries only the model and has no view model.
    /// </summary>
    public class BoardReadyTest : SolitaireChannel
    {
        /* Data */
        public AlraVex.SolitaireBoardModel board;
        public string functionName = "BoardReadyTest";

        /* Constructor */
        public BoardReadyTest(AlraVex.SolitaireBoardModel board)
        {
            this.board = board;
        }
    }

    /// <summary>
    /// Start a game. Event that is called from WelcomePage when the Play button is pressed.
    /// In Solitaire/Klondike all game functionality is added after this event so be sure to add to any listeners after this event.
    /// </summary>
    public class StartGame : GameChannel
    {
        /* Data */
        public List<AlraVex.Player> players { get; private set; }

        /// <summary>
        /// The buses are stored as given. Neither constructor checks them for null.
        /// </summary>
        public IEventBus boardBus;

        public IEventBus endGameBus;

        /// <summary>
        /// Null when the three-argument constructor is used.
        /// </summary>
        public GameKlondikeBase game;

        /// <summary>
        /// Holds the functionName representing this event. While most errorhandling has been removed the functionality name is one of less then a handful handlers and is used in several scripts.
        /// If the name of the event in a listener is changed make sure that all other scripts are updated to use the new version.
        /// </summary>
        public string functionName = "StartGame";

        /* Constructor */
        public StartGame(List<AlraVex.Player> players, IEventBus boardBus, IEventBus endGameBus)
        {
            this.players = players;
            this.boardBus = boardBus;
            this.endGameBus = endGameBus;
        }
        /// <summary>
        /// Same as the constructor above, and also carries the game instance.
        /// </summary>
        public StartGame(List<AlraVex.Player> players, IEventBus boardBus, IEventBus endGameBus, GameKlondikeBase game)
        {
            this.players = players;
            this.boardBus = boardBus;
            this.endGameBus = endGameBus;
            this.game = game;
        }

        /* Methods */
        public AlraVex.Player GetLocalPlayer()
        {
            // A single player is returned even if isLocalPlayer is false, so solo games do not
            // need that flag set.
            if (players.Count == 1)
            {
                return players[0];
            }

            // With several players the first one flagged local wins. Any later flagged players are
            // ignored.
            foreach (AlraVex.Player player in players)
            {
                if (player.isLocalPlayer)
                {
                    return player;
                }
            }

            // Reached when the list is empty or no player is flagged local. A null players list
            // throws a NullReferenceException at the Count check instead.
            throw new UnityEngine.UnityException("No local players found in StartGame event!");
        }
    }

    /// <summary>
    /// Sent before StopGame. The parameterless constructor leaves gameResult null, so listeners
    /// must handle a missing result.
    /// </summary>
    public class BeforeStopGame : GameChannel
    {
        /* Data */
        public IEndGameResult gameResult
        {
            get;
            private set;
        }


        /* Constructor */
        public BeforeStopGame()
        {
        }

        public BeforeStopGame(IEndGameResult gameResult)
        {
            this.gameResult = gameResult;
        }
    }

    /// <summary>
    /// Stop a game. This event will trigger timer to stop and set all sub-components in to a state waiting to start a new game.
    /// Statistics are also updated with more information.
    /// </summary>
    public class StopGame : GameChannel
    {
        /// <summary>
        /// Holds the functionName representing this event. While most errorhandling has been removed the functionality name is one of less then a handful handlers and is used in several scripts.
        /// If the name of the event in a listener is changed make sure that all other scripts are updated to use the new version.
        /// </summary>
        public string functionName = "StopGame";
    }

    /// <summary>
    /// Event to be called on when a game shall be paused and stopped. This event is when the user shall be prompted with a message whether it shall happen or not.
    /// </summary>
    public class PauseGame : GameChannel
    {
        /// <summary>
        /// Null when the parameterless constructor is used.
        /// </summary>
        public IEndGameResult temporaryResult;

        /// <summary>
        /// Holds the functionName representing this event. While most errorhandling has been removed the functionality name is one of less then a handful handlers and is used in several scripts.
        /// If the name of the event in a listener is changed make sure that all other scripts are updated to use the new version.
        /// </summary>
        public string functionName = "PauseGame";

        public PauseGame()
        {
        }

        public PauseGame(IEndGameResult result)
        {
            temporaryResult = result;
        }
    }

    public class ResumeGame : GameChannel
    {
        /// <summary>
        /// Holds the functionName representing this event. While most errorhandling has been removed the functionality name is one of less then a handful handlers and is used in several scripts.
        /// If the name of the event in a listener is changed make sure that all other scripts are updated to use the new version.
        /// </summary>
        public string functionName = "ResumeGame";
    }

    /// <summary>
    /// gameResult is set only in the constructor and can still be null if null is passed in.
    /// </summary>
    public class TheGameHasFinished : GameChannel
    {
        public TheGameHasFinished(IEndGameResult result)
        {
            gameResult = result;
        }

        /* Data*/
        public IEndGameResult gameResult
        {
            get;
            private set;
        }
    }

    public class RowResizerLaunch : GameChannel
    {
    }

    public class StartRibbonPlay : GameChannel
    {
    }

    /// <summary>
    /// Derives from GameEvent, not GameChannel, so it has no channelName field.
    /// </summary>
    public class GameModalResumed : GameEvent
    {
    }

    /// <summary>
    /// Event to be triggered if the Play game button in Menu or NewGameMenu is pressed.
    /// </summary>
    public class NewGameSinglePlayerPressed : GameChannel
    {
        /* Constructor */
        public NewGameSinglePlayerPressed(bool isRedeal)
        {
            // True when the request is a redeal rather than a fresh game.
            this.isRedeal = isRedeal;
        }

        /* Data*/
        public bool isRedeal
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// Same shape as NewGameSinglePlayerPressed, kept as a separate type so listeners can tell the
    /// leaderboard path apart.
    /// </summary>
    public class NewLeaderboardPlayPressed : GameChannel
    {
        /* Constructor */
        public NewLeaderboardPlayPressed(bool isRedeal)
        {
            this.isRedeal = isRedeal;
        }

        /* Data*/
        public bool isRedeal
        {
            get;
            private set;
        }
    }

    public class NewHighscoreScore : GameChannel
    {
    }

    public class NewHighscoreTime : GameChannel
    {
    }

    /// <summary>
    /// Event to be triggered if the Play game button in Menu or NewGameMenu is pressed in solitaire or klondike.
    /// </summary>
    public class ClickOverlayNewGameContextMenu : GameChannel
    {
    }

    public class LanguageUpdated : GameChannel
    {
        /// <summary>
        /// Stored without checks. Null or empty values reach listeners unchanged.
        /// </summary>
        public string newLanguage;
        public LanguageUpdated(string newLanguage)
        {
            this.newLanguage = newLanguage;
        }
    }

    public class LanguageSetAtRegister : GameChannel
    {
        public string language;
        public LanguageSetAtRegister(string language)
        {
            this.language = language;
        }
    }

    #endregion
}
