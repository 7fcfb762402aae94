/*
 * Registers debug-menu functions that end, win, lose or draw the current match, drive the opponent
 * AI, switch the magic chance and set tourney score or the forced shuffle id. Game lifecycle
 * events track whether a match is running and which player is local and which is the opponent; the
 * menu functions act on those players. Most actions branch on GameKlondikeBase.Instance: when it
 * exists, players are reached through their boards' managers, otherwise through the Player's own
 * managers and game data. Ending a match from here publishes BeforeStopGame, StopGame and
 * TheGameHasFinished in that order.
 */
using System.Collections.Generic;
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;
using AlraVex;
using Jalbelio.Leaderboard;
using Jalbelio.BoardV2;
using DG.Tweening;

public class DebugGame:LanmeLia {

    /// <summary>
    /// Static, so it can be read without this instance. It is set by the two Go To Last Round menu
    /// functions registered below.
    /// </summary>
    public static bool goToLastRound = false;
    /// <summary>
    /// StartGame sets this and BeforeStopGame clears it. The end-game functions check it, so
    /// clicking them again after the match has ended does nothing.
    /// </summary>
    private bool gameRunning;
    private List<Player> currentGamePlayers;
    private Player localPlayer;
    /// <summary>
    /// Holds the last non-local player from the StartGame list. Unlike localPlayer it is not reset
    /// at StartGame; it is cleared only when the game finishes.
    /// </summary>
    private Player otherRandomPlayer;
    private bool fullTimeElapsed;
    /// <summary>
    /// Assigned when the ShuffleManager provider event reaches the listener in Start. The
    /// shuffle-id functions dereference it, so that event must have arrived before they are used.
    /// </summary>
    ShuffleManager shuffleManager;

    void Start () {
        // Outside debug builds Start returns before calling base.Start, so no listener or menu
        // function is registered.
        if(!Debug.isDebugBuild) return;
        base.Start();
        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<ShuffleManager>>(this,ev=>{
            shuffleManager = ev.instance;
        });
        AddDebug();
        AddScoreAndMultiplierOptions();
        AddGoToLastRoundDebug();
	}
	
	/// <summary>
	/// The N key does the same as the "Enable NewGame Button" menu function.
	/// </summary>
	void Update () {

        if(Debug.isDebugBuild && Input.GetKeyUp(KeyCode.N))
        {
            EnableNewGameButton();
        }

    }

    protected void AddDebug() {

        // These listeners maintain gameRunning and the player fields that the menu functions below
        // read.
        eventBus.AddListener<GameChannel.StartGame>(this, this.AtStartGame);
        eventBus.AddListener<GameChannel.BeforeStopGame>(this, this.AtBeforeStopGame);
        eventBus.AddListener<GameChannel.StopGame>(this, this.AtStopGame);
        eventBus.AddListener<GameChannel.TheGameHasFinished>(this, this.AtTheGameHasFinished);

        eventBus.Publish(new DebugChannel.AddDebugFunction() {
            name = "Game/End game",
            function = () => {
                if (!gameRunning)
                    return;
                var endGameResult = new EndGameResultBoardV2(currentGamePlayers, fullTimeElapsed);
                // The events go out in lifecycle order. AtBeforeStopGame clears gameRunning during
                // the first one, and AtTheGameHasFinished nulls the player fields after the last.
                eventBus.Publish(new GameChannel.BeforeStopGame(endGameResult));
                eventBus.Publish(new GameChannel.StopGame());
                eventBus.Publish(new GameChannel.TheGameHasFinished(endGameResult));
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunction() {
            name = "Game/Win game",
            function = () => {
                EndGameWithScores(100, 101);
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunction() {
            name = "Game/Win game 4K",
            function = () => {
                if(!gameRunning)
                    return;
                // On the board path this stops the opponent's automatic play, pauses the local
                // magnet manager and fills the local foundations.
                if(GameKlondikeBase.Instance != null) {
                    var otherBoard = GameKlondikeBase.Instance.GetPlayerBoard(otherRandomPlayer);
                    otherBoard.managers.playerAutoController.Stop();

                    var localBoard = GameKlondikeBase.Instance.GetPlayerBoard(localPlayer);
                    localBoard.managers.magnet.Pause();
                    localBoard.managers.autoWin.FillFoundations();

                } else {
                    // On the other path the local autoEndManager is disabled before the board's
                    // foundations are filled.
                    localPlayer.managers.autoEndManager.Disable();
                    localPlayer.gameData.board.FillFoundations();
                    if(localPlayer.managers.autoEndManager != null) {
                        localPlayer.managers.autoEndManager.Disable();
                    }
                }
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunction() {
            name = "Game/Lose game",
            function = () => {
                EndGameWithScores(100, 90);
            }
        });
        eventBus.Publish(new DebugChannel.AddDebugFunction() {
            name = "Game/Lose game narrow/1 Point",
            function = () => {
                EndGameWithScores(100, 99);
            }
        });
        eventBus.Publish(new DebugChannel.AddDebugFunction() {
            name = "Game/Lose game narrow/2 Points",
            function = () => {
                EndGameWithScores(100, 98);
            }
        });
        eventBus.Publish(new DebugChannel.AddDebugFunction() {
            name = "Game/Lose game narrow/3 Points",
            function = () => {
                EndGameWithScores(100, 97);
            }
        });
        eventBus.Publish(new DebugChannel.AddDebugFunction() {
            name = "Game/Lose game narrow/4 Points",
            function = () => {
                EndGameWithScores(100, 96);
            }
        });
        eventBus.Publish(new DebugChannel.AddDebugFunction() {
            name = "Game/Lose game narrow/5 Points",
            function = () => {
                EndGameWithScores(100, 95);
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunction() {
            name = "Game/Lose game 4K",
            function = () => {
                EndGameWithScores(154, 100);
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunction() {
            name = "Game/Draw game",
            function = () => {
                EndGameWithScores(100, 100);
            }
        });
        eventBus.Publish(new DebugChannel.AddDebugFunction() {
            name = "Game/Stop AI",
            function = () => {
                // The board path reaches the opponent's controller through its board. The other
                // path checks for a missing opponent or controller first.
                if(GameKlondikeBase.Instance != null) {
                    var otherBoard = GameKlondikeBase.Instance.GetPlayerBoard(otherRandomPlayer);
                    otherBoard.managers.playerAutoController.Stop();
                } else if(otherRandomPlayer != null && otherRandomPlayer.managers.playerAutoController != null) {
                    otherRandomPlayer.managers.playerAutoController.Stop();
                }
            }
        });
        eventBus.Publish(new DebugChannel.AddDebugFunction() {
            name = "Game/Start AI",
            function = () => {
                if(GameKlondikeBase.Instance != null) {
                    var otherBoard = GameKlondikeBase.Instance.GetPlayerBoard(otherRandomPlayer);
                    otherBoard.managers.playerAutoController.Start();
                } else if(otherRandomPlayer != null && otherRandomPlayer.managers.playerAutoController != null) {
                    otherRandomPlayer.managers.playerAutoController.Start();
                }
            }
        });
        eventBus.Publish(new DebugChannel.AddDebugFunction() {
            name = "Game/AI Win game 4K(send cards)",
            function = () => {
                // Stops the opponent's automatic play and fills the opponent's foundations instead
                // of the local player's.
                if(GameKlondikeBase.Instance != null) {
                    var otherBoard = GameKlondikeBase.Instance.GetPlayerBoard(otherRandomPlayer);
                    otherBoard.managers.playerAutoController.Stop();
                    otherBoard.managers.autoWin.FillFoundations();
                } else {
                    if(otherRandomPlayer != null && otherRandomPlayer.managers.playerAutoController != null) {
                        otherRandomPlayer.managers.playerAutoController.Stop();
                    }
                    otherRandomPlayer.gameData.board.FillFoundations();
                }
            }
        });
        eventBus.Publish(new DebugChannel.AddDebugFunction() {
            name = "Game/Enable NewGame Button",
            function = () => {
                EnableNewGameButton();
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunction() {
            name = "Game/Pause game",
            function = () => {
                eventBus.Publish(new GameChannel.PauseGame());
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunction() {
            name = "Game/Resume game",
            function = () => {
                eventBus.Publish(new GameChannel.ResumeGame());
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunction() {
            name = "Game/AI magic chance100%",
            function = () => {
                // The static override lives on a different class for each board kind, so the flag
                // is set only for the kind currently running.
                if(GameKlondikeBase.Instance != null) {
                    Jalbelio.BoardV2.Opponent.PlayerAutoControllerBoardV2.testOverrideChangeRandomUseMagic = true;
                } else {
                    AlraVex.BaseHintStrategy.testOverrideChangeRandomUseMagic = true;
                }
                Debug.Log("Force AI to ignore chance - use magic when conditions are met.");
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunction() {
            name = "Game/AI magic chance normal",
            function = () => {
                if(GameKlondikeBase.Instance != null) {
                    Jalbelio.BoardV2.Opponent.PlayerAutoControllerBoardV2.testOverrideChangeRandomUseMagic = false;
                } else {
                    AlraVex.BaseHintStrategy.testOverrideChangeRandomUseMagic = false;
                }
                Debug.Log("AI use magic when conditions are met.");
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunction() {
            name = "Various/Magic button anim START",
            function = () => {
                eventBus.Publish(new BoardChannel.AnimateBeingBehind(true));
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunction() {
            name = "Various/Magic button anim STOP",
            function = () => {
                eventBus.Publish(new BoardChannel.AnimateBeingBehind(false));
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunctionWithParam() {
            name = "Shuffle ID/Set forced shuffle ID",
            functionWithParam = (string paramValue) => { 
                // The text must parse as an int or int.Parse throws. The default of -1 matches the
                // value the reset function writes.
                int id = int.Parse(paramValue);
                shuffleManager.forceShuffleId = id;
            },
            defaultParamvalue = "-1"
        });
        eventBus.Publish(new DebugChannel.AddDebugFunction() {
            name = "Shuffle ID/Reset shuffle ID",
            function = () => { 
                shuffleManager.forceShuffleId = -1;
            }
        });
    }

    private void EnableNewGameButton()
    {
        if (GameKlondikeBase.Instance != null)
        {
            GameKlondikeBase.Instance.GetUserBoard().myBus.Publish(new BoardChannel.EnableNewGameButton());
        }
        else
        {
            localPlayer.gameData.board.myBus.Publish(new BoardChannel.EnableNewGameButton());
        }

    }

    /// <summary>
    /// With players [A local, B remote], localPlayer becomes A and otherRandomPlayer becomes B. If
    /// several players are non-local, the last one in the list is kept.
    /// </summary>
    void AtStartGame(GameChannel.StartGame e) {
        gameRunning = true;
        currentGamePlayers = e.players;
        localPlayer = null;
        foreach(var p in currentGamePlayers) {
            if(p.isLocalPlayer) {
                localPlayer = p;
            } else {
                otherRandomPlayer = p;
            }
        }

    }

    void AtBeforeStopGame(GameChannel.BeforeStopGame e) {
        gameRunning = false;
    }
    void AtStopGame(GameChannel.StopGame e) {

    }
    void AtTheGameHasFinished(GameChannel.TheGameHasFinished e) {
        currentGamePlayers = null;
        localPlayer = null;
        otherRandomPlayer = null;
    }

    private void AddScoreAndMultiplierOptions() {
        var s = LanmeLia.GetMHModule<LeaderboardTournamentScoreMHModule>();
        // Without the tourney module, or with it disabled, none of the tourney functions are
        // registered.
        if(s == null || !s.enabled.AsBool) return;

        // Fetched once here, so the functions below all act on this same object.
        var tournamentScore = s.GetLdbTournamentScore();
        EventBus.Instance.Publish(new DebugChannel.AddDebugFunctionWithParam() {
            name = "Game/Tourney Score +value",
            functionWithParam = (string value) => { 
                long parsedValue;
                // Text that is not a valid long is ignored and nothing is published.
                if(long.TryParse(value, out parsedValue)) { 
                    tournamentScore.AddDebugScore(parsedValue);
                    
                    if(GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.GetUserBoard()!=null) {
                        // After the debug score is added, the user board is told on its own bus.
                        // The event carries zeros rather than the new total.
                        GameKlondikeBase.Instance.GetUserBoard().myBus.Publish(new BoardV2Channel.ScoreUpdateEvent(0,0,localPlayer));
                    }
                }
            }
        });
        EventBus.Instance.Publish(new DebugChannel.AddDebugFunction() {
            name = "Game/Tourney Multiplier +1",
            function = () => { 
                tournamentScore.AddDebugMultiplier(1);
            }
        });
        EventBus.Instance.Publish(new DebugChannel.AddDebugFunctionWithParam() {
            name = "Game/Tourney Multiplier +value",
            functionWithParam = (string value) => {
                int parsedValue;
                if(int.TryParse(value, out parsedValue)) {
                    tournamentScore.AddDebugMultiplier(parsedValue);
                }
            }
        });
    }

    private void AddGoToLastRoundDebug() {
        EventBus.Instance.Publish(new DebugChannel.AddDebugFunction() {
            name = "Game/Go To Last Round : TRUE",
            function = () => { goToLastRound = true; }
        });
        EventBus.Instance.Publish(new DebugChannel.AddDebugFunction() {
            name = "Game/Go To Last Round : FALSE",
            function = () => { goToLastRound = false; }
        });
    }

    /// <summary>
    /// The opponent's score comes first. "Win game" passes (100, 101), so the local player leads by
    /// one; "Draw game" passes equal scores. The gameRunning guard makes the call a no-op between
    /// matches.
    /// </summary>
    private void EndGameWithScores(int opponentPoints, int myPoints) {
        if(!gameRunning) {
            return;
        }
        // Without an opponent no scores are written, but the match still ends below.
        if(otherRandomPlayer!=null) {
            if(GameKlondikeBase.Instance != null) {
                var otherBoard = GameKlondikeBase.Instance.GetPlayerBoard(otherRandomPlayer);
                otherBoard.managers.playerGameData.Score = opponentPoints;
                // At 154 points or more, CardsSent is set to the count of all playing cards on
                // that board. "Lose game 4K" passes (154, 100), so only the opponent's count
                // changes.
                if(opponentPoints>=154) {
                    otherBoard.managers.playerGameData.CardsSent = otherBoard.boardController.boardState.GetAllCards(Jalbelio.BoardV2.Card.Type.PlayingCard).Count;
                }
                // Each board gets its score event on its own bus, with the matching player.
                otherBoard.myBus.Publish(new BoardV2Channel.ScoreUpdateEvent(opponentPoints,0,otherRandomPlayer));

                var localBoard = GameKlondikeBase.Instance.GetPlayerBoard(localPlayer);
                localBoard.managers.playerGameData.Score = myPoints;
                if(myPoints>=154) {
                    localBoard.managers.playerGameData.CardsSent = localBoard.boardController.boardState.GetAllCards(Jalbelio.BoardV2.Card.Type.PlayingCard).Count;
                }
                localBoard.myBus.Publish(new BoardV2Channel.ScoreUpdateEvent(myPoints,0,localPlayer));
            } else {
                // The non-board path only writes the scores and publishes no score event.
                otherRandomPlayer.gameData.SetPlayerScore(opponentPoints);
                localPlayer.gameData.SetPlayerScore(myPoints);
            }
        }

        var endGameResult = new EndGameResultBoardV2(currentGamePlayers, fullTimeElapsed);
        eventBus.Publish(new GameChannel.BeforeStopGame(endGameResult));
        eventBus.Publish(new GameChannel.StopGame());
        eventBus.Publish(new GameChannel.TheGameHasFinished(endGameResult));
    }

}
