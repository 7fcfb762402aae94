/*
 * Registers debug menu entries for the shops, in debug builds only. Start subscribes to game start
 * and stop to remember the local player and an opponent. It then publishes one AddDebugFunction
 * per entry: reset the welcome shop flag, open several shop screens, make the next IAP validation
 * fail, and force a narrow loss. The narrow-loss entry uses the remembered players to script a
 * one-point defeat on either the V1 or the V2 board through a short DOTween sequence.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.DebugChannel;
using Jalbelio.Navigation;
using Jalbelio.BoardV2;
using AlraVex;

using DRADAFEN;
using DRADAFEN.UnityIAP;
using DG.Tweening;
using UnityEngine.EventSystems;

using BoardV2Channel = Jalbelio.BoardV2.BoardV2Channel;
using DrabeLia = AlraVex.DrabeLia;

public class DebugShops : LanmeLia
{

    private List<Player> currentGamePlayers = null;
    private Player localPlayer = null;
    private Player otherRandomPlayer = null;

    void Start()
    {
        // Returns before base.Start in release builds, so no subscriptions or debug entries exist
        // there.
        if (!Debug.isDebugBuild) { return; }

        base.Start();
        EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtGameStart);
        EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtGameEnd);
        AddDebug();


    }

    // Add debug functions - this will be added to the actual DebugInGameStates
    protected void AddDebug()
    {
        // Entry names use "Shops/..." paths, and each function runs only when it is chosen from
        // the debug menu.
        eventBus.Publish(new AddDebugFunction()
        {
            name = "Shops/Set WelcomeShop Not Shown",
            function = () =>
            {
                bool shown = false;
                WelcomePackageShop.SetWelcomeShopModalShown(shown);
            }
        });

        eventBus.Publish(new AddDebugFunction()
        {
            name = "Shops/Open narrow loss shop",
            function = () =>
            {
                OpenNarrowLossshop();
            }
        });


        eventBus.Publish(new AddDebugFunction()
        {
            name = "Shops/Open default shop",
            function = () =>
            {
                // Each open entry passes its ShopType, boxed to object, as the screen argument.
                eventBus.Publish(new NavigationChannel.Open(new AlraVex.DrabeLia.MagicShopScreen(Manager.ScreenType.Modal), (object)ShopType.defaultShop));
            }
        });

        eventBus.Publish(new AddDebugFunction()
        {
            name = "Shops/Open zero shop",
            function = () =>
            {
                eventBus.Publish(new NavigationChannel.Open(new AlraVex.DrabeLia.MagicShopScreen(Manager.ScreenType.Modal), (object)ShopType.zeroShop));
            }
        });

        eventBus.Publish(new AddDebugFunction()
        {
            name = "Shops/Open welcome shop",
            function = () =>
            {
                eventBus.Publish(new NavigationChannel.Open(new AlraVex.DrabeLia.MagicShopScreen(Manager.ScreenType.Modal), (object)ShopType.welcomeShop));
            }
        });

        eventBus.Publish(new AddDebugFunction()
        {
            name = "Shops/Open convert in round",
            function = () =>
            {
                eventBus.Publish(new NavigationChannel.Open(new DrabeLia.ConvertDuringRoundScreen(Manager.ScreenType.Modal), (object)ShopType.convertDuringRound));
            }
        });

        eventBus.Publish(new AddDebugFunction()
        {
            name = "Shops/Next validation fail",
            function = () =>
            {
                // Only sets a flag on UnityIAPValidator; what happens on the next validation is up
                // to that class.
                UnityIAPValidator.failNextValidation = true;
            }
        });
    }


    private void AtGameStart(GameChannel.StartGame e)
    {
        this.currentGamePlayers = e.players;
        this.localPlayer = null;
        // With several opponents, the last non-local player in the list ends up as
        // otherRandomPlayer.
        foreach (Player p in currentGamePlayers)
        {
            if (p.isLocalPlayer)
            {
                this.localPlayer = p;
            }
            else
            {
                this.otherRandomPlayer = p;
            }
        }
    }

    private void AtGameEnd(GameChannel.StopGame e)
    {
        // Clearing both players makes the narrow-loss entry fall back to opening the screen
        // directly.
        this.localPlayer = null;
        this.otherRandomPlayer = null;
        this.currentGamePlayers = null;
    }

    private void OpenNarrowLossshop()
    {
        // Outside a game there is nobody to lose to, so the screen opens with true as its
        // argument.
        if (localPlayer == null || otherRandomPlayer == null)
        {
            eventBus.Publish(new NavigationChannel.Open(new AlraVex.DrabeLia.NarrowLossShopScreen(Manager.ScreenType.Modal), (object)true));
        }
        else
        {
            // A started GameKlondikeBase instance selects the V2 board path; otherwise the V1 path
            // is used.
            if (GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.gameStarted)
            {
                this.FinishGameForBoardV2();
            }
            else
            {
                this.FinishGameForBoardV1();
            }
        }
    }

    private void FinishGameForBoardV1()
    {
        Sequence mySequence = DOTween.Sequence();
        mySequence.AppendCallback(() =>
        {
            // Opponent 20 against local 19 gives a one-point loss; score events are published so
            // the boards receive the new values.
            this.otherRandomPlayer.gameData.SetPlayerScore(20);
            this.otherRandomPlayer.gameData.board.myBus.Publish(
                new BoardChannel.ScoreUpdateEvent(20, 0, otherRandomPlayer));

            this.localPlayer.gameData.SetPlayerScore(19);
            this.localPlayer.gameData.board.myBus.Publish(
                new BoardChannel.ScoreUpdateEvent(19, 0, localPlayer));
            this.localPlayer.gameData.board.myBus.Publish(new BoardChannel.EnableNewGameButton());
        });
        // Waits half a second after enabling the new game button before clicking it.
        mySequence.AppendInterval(0.5f);
        mySequence.AppendCallback(() =>
        {
            NewGameButton newGame = GameObject.FindObjectOfType<NewGameButton>();
            PointerEventData pointer = new PointerEventData(EventSystem.current);
            if (newGame != null)
            {
                // Simulates a tap by sending a pointer click to the found button; if none is
                // found, nothing happens.
                ExecuteEvents.Execute(newGame.gameObject, pointer, ExecuteEvents.pointerClickHandler);
            }
        });
        mySequence.Play();
    }

    private void FinishGameForBoardV2()
    {
        Sequence mySequence = DOTween.Sequence();
        // Both boards are fetched when the entry runs, and the callbacks below capture them.
        Jalbelio.BoardV2.SolitaireBoardModel opponentBoard = GameKlondikeBase.Instance.GetPlayerBoard(this.otherRandomPlayer);
        Jalbelio.BoardV2.SolitaireBoardModel localPlayerBoard = GameKlondikeBase.Instance.GetPlayerBoard(this.localPlayer);
        mySequence.AppendCallback(() =>
        {
            opponentBoard.managers.playerGameData.Score = 20;
            opponentBoard.myBus.Publish(
                new BoardV2Channel.ScoreUpdateEvent(20, 0, otherRandomPlayer));

            localPlayerBoard.managers.playerGameData.Score = 19;
            localPlayerBoard.myBus.Publish(new BoardV2Channel.ScoreUpdateEvent(19, 0, localPlayer));
            opponentBoard.managers.playerAutoController.Stop();
        });
        mySequence.AppendInterval(0.5f);
        mySequence.AppendCallback(() =>
        {
            // Half a second after the scores change, the V2 path marks the local player stuck,
            // where the V1 path clicks the new game button instead.
            localPlayerBoard.managers.playerGameData.IsStuck = true;
        });

        mySequence.Play();
    }
}
