/*
 * Tracks app pause and resume to drive the tournament cooldown and to forfeit a game left in the
 * background too long. Event listeners keep the shared flags current: whether a round is running,
 * whether a cooldown is showing, whether the tournament was just won, and which players are in the
 * game. OnApplicationPause reads these flags. On pause it records the time and may start a
 * cooldown. On resume it may backdate the cooldown through ResetCooldown, and it ends the game as
 * a forfeit once the time away exceeds maxTimeToWaitInBg.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.DebugChannel;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Jalbelio.Notifications;
using AlraVex;

public class ApplicationManager : LanmeLia 
{
    /// <summary>
    /// Seconds in the background after which a running game is forfeited. ResetCooldown also
    /// subtracts this amount from the cooldown start time.
    /// </summary>
    private int maxTimeToWaitInBg = 900;
    private int testTimeToWaitInBg = 15;
    /// <summary>
    /// Time.realtimeSinceStartup at the last pause, truncated to whole seconds.
    /// </summary>
    private int timeAppWentToBg;

    private TournamentManager tournamentManager;
    private TournamentManagerMHModule tournamentModule;

    private bool pauseWasSet;
    private bool cooldownScreenOn;
    /// <summary>
    /// Set only when the round that just ended was won and the tournament finished with its finale.
    /// While it is set, pause and resume leave the cooldown alone.
    /// </summary>
    private bool userWonTournament;
    private bool attached;

    /// <summary>
    /// True from TournamentRoundStart until TournamentRoundEnd, or until a background forfeit
    /// clears it.
    /// </summary>
    private bool gameOn;

    private List<Player> allPlayers;

    void WarningsClear()
    {
        if (testTimeToWaitInBg == 15) { };
    }

	void Start () 
    {
        AttachListeners();
	}

    void AttachListeners()
    {
        if(attached)
        {
            return;
        }

        // LanmeLia's Start runs inside the guard, so it runs once even though this method is
        // reached from both Start and OnApplicationPause.
        base.Start();

        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, (e) => 
        {
            tournamentModule = GetMHModule<TournamentManagerMHModule>();
            // The cast yields null for other BaseTournamentManager types, and ResetCooldown then
            // returns early.
            tournamentManager = e.instance as TournamentManager;

            if (tournamentManager != null)
            {
                // If a cooldown is still counting down when the manager arrives, the flag starts
                // true, so a pause will not start another cooldown.
                cooldownScreenOn = tournamentManager.GetCooldownSecondsRemained() > 0;
                this.Log("At start cooldown is " + tournamentManager.GetCooldownSecondsRemained());
            }

        });

        attached = true;

        MHSessionID.Get();

        // called when tournament GameCounterCooldown is screen is on, called from cooldown logic (hacked)
        EventBus.Instance.AddListener<TournamentChannel.CooldownStarted>(this, (ev) => 
        {
            cooldownScreenOn = true;

            EventBus.Instance.Publish(new NotificationsChannel.ScheduleNotification(NotificationType.CooldownCleared));
        });

        EventBus.Instance.AddListener<TournamentChannel.CooldownFinished>(this, (ev) => 
        {
            cooldownScreenOn = false;

            EventBus.Instance.Publish(new NotificationsChannel.CancelNotification(NotificationType.CooldownCleared));
        });

        // user can win in last game and then go with user leaves tournament, so do not record cooldown at end
        EventBus.Instance.AddListener<NavigationChannelTournament.TournamentRoundStart>(this, (ev) => 
        {
            gameOn = true;
            userWonTournament = false;
        });

        EventBus.Instance.AddListener<GameChannel.StartGame>(this, (ev) => 
        {
            // Kept only to build the forfeit result. It stays null if no StartGame was seen.
            allPlayers = ev.players;
        });

        EventBus.Instance.AddListener<NavigationChannelTournament.TournamentRoundEnd>(this, (ev) => 
        {
            if (ev.tournament != null)
            {
                if (ev.gameResult.GetResult() == ResultType.Won || ev.gameResult.GetResult() == ResultType.Won4K)
                {
                    if (ev.tournament.IsFinishedWithFinalePlayed())
                    {
                        userWonTournament = true;
                    }
                }
            } 

            gameOn = false;
        });
    }

    public void OnApplicationPause(bool pauseStatus)
    {
        // Attaching here too means the listeners exist even if a pause callback arrives before
        // Start. The attached flag makes repeat calls return at once.
        AttachListeners();

        if (pauseStatus)
        {
            pauseWasSet = true;

            EventBus.Instance.Publish(new ApplicationChannel.ApplicationPausedInGame());

            // The engine's real time, which keeps running while the app is in the background.
            timeAppWentToBg = (int)Time.realtimeSinceStartup;

            this.Log("OnApplication Manager Pause ");

            // user lost Game and needs to play 
            if (tournamentModule != null && tournamentModule.cooldown_enabled.AsBool && !cooldownScreenOn && !userWonTournament && gameOn)
            {
                this.Log("OnApplication Manager Pause setting cooldown ");
                // Leaving in the middle of a round starts the cooldown at the current Unix time.
                EventBus.Instance.Publish(new TournamentChannel.SetCooldownStartTime(DateTimeUtil.GetUnixTimestamp()));
            }
        }
        else
        {
            // A resume with no recorded pause before it is ignored.
            if (pauseWasSet == false)
            {
                return;
            }

            this.Log("OnApplication Manager Resume ");

            pauseWasSet = false;


            EventBus.Instance.Publish(new ApplicationChannel.ApplicationResumedInGame());

            // If the round is still running and no cooldown screen was already up, the cooldown
            // set at pause is backdated.
            if (!cooldownScreenOn && !userWonTournament && gameOn)
            {
                ResetCooldown();
            }

            // Example: paused at realtime 100 and resumed at 1101 gives 1001 > 900, so the game is
            // forfeited. Resuming at 1000 gives exactly 900, which is not greater, so the game
            // goes on.
            if ((int)Time.realtimeSinceStartup - timeAppWentToBg > maxTimeToWaitInBg && gameOn)
            {
                EndGameResult endGameResult = new EndGameResult(allPlayers, true, false, -1);
                endGameResult.SetResultForfeit();

                EventBus.Instance.Publish(new GameChannel.BeforeStopGame(endGameResult));
                EventBus.Instance.Publish(new GameChannel.StopGame());
                EventBus.Instance.Publish(new GameChannel.TheGameHasFinished(endGameResult));

                allPlayers = null;
                this.Log("it was in background for more than 15 minutes");
                ResetCooldown();
                gameOn = false;
                userWonTournament = false;
            }
        }
    }

    /// <summary>
    /// Moves the cooldown start back by maxTimeToWaitInBg seconds, so a start of 10,000 becomes
    /// 9,100, and cancels the pending cooldown-cleared notification. It does nothing when no
    /// TournamentManager was provided or the cooldown is disabled.
    /// </summary>
    void ResetCooldown()
    {
        if (tournamentManager == null)
        {
            return;
        }

        if (tournamentModule == null || tournamentModule.cooldown_enabled.AsBool == false)
        {
            return;
        }

        EventBus.Instance.Publish(new TournamentChannel.SetCooldownStartTime(DateTimeUtil.GetUnixTimestamp() - maxTimeToWaitInBg));

        EventBus.Instance.Publish(new NotificationsChannel.CancelNotification(NotificationType.CooldownCleared));

        this.Log("app manager : reset cooldown " + tournamentManager.GetCooldownSecondsRemained());
    }


}
