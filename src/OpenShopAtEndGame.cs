/*
 * One second after each game start, opens the magic shop screen and then ends the game. It
 * publishes before-stop, stop and game-finished events, with a result built from that game's
 * players.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Navigation;
using Jalbelio.Events;
using System.Collections.Generic;
using AlraVex;

public class OpenShopAtEndGame : LanmeLia
{
    List<Player> currentGamePlayers;

    GameChannel.StartGame e;

    // Use this for initialization
    void Start()
    {
        base.Start();

        EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
    }

    void AtStartGame(GameChannel.StartGame e)
    {
        this.e = e;
        // Invoke finds the method by its name string, so renaming AtStartGame2 breaks the delayed
        // call. The field e keeps only the latest start event.
        Invoke("AtStartGame2", 1);
    }

    void AtStartGame2()
    {
        currentGamePlayers = e.players;
        EventBus.Instance.Publish<NavigationChannel.Open>(new NavigationChannel.Open(new DrabeLia.MagicShopMetaScreen()));
        eventBus.Publish<GameChannel.BeforeStopGame>(new GameChannel.BeforeStopGame());
        eventBus.Publish<GameChannel.StopGame>(new GameChannel.StopGame());
        // The event is published after StopGame, so listeners such as TournamentManager receive a
        // finished game built from the stored players.
        eventBus.Publish<GameChannel.TheGameHasFinished>(new GameChannel.TheGameHasFinished(new EndGameResult(currentGamePlayers, false, false, -1)));
    }
}
