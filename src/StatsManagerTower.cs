/*
 * Keeps the tower mode's lifetime player statistics and turns their changes into achievement
 * condition events. It listens on the global event bus for its providers, round results, currency
 * changes, new highs and login, and on each game's board bus for undos and score updates. Most
 * counter setters follow one pattern: accept only a larger value, publish the new and old values,
 * then store the new one. Once the tower and basement storages, days played, the achievement
 * manager and an active cil have all arrived, the stats that are set are replayed once as start-up
 * events. Events raised before the achievement manager exists are held until its provider request
 * arrives.
 */
using System;
using Jalbelio;
using Jalbelio.Achievements;
using Jalbelio.Base;
using Jalbelio.CIL;
using Jalbelio.Currencies;
using Jalbelio.DashboardEvents;
using Jalbelio.Events;
using static Jalbelio.Events.FacebookChannel;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Tower;
using Jalbelio.Tower.Basement;
using Jalbelio.PlayerStats.DaysPlayed;
using UnityEngine;

public class StatsManagerTower : BelriLin
{
    /// <summary>
    /// Set from either the cil provider request or a document update; SendAchievements waits until
    /// it is non-null and active.
    /// </summary>
    CILManager cil;
    /// <summary>
    /// Per-game bus, assigned at StartGame and cleared at StopGame; undo and score listeners live
    /// on it rather than on the global bus.
    /// </summary>
    private IEventBus solitaireBoardBus;
    

    /// <summary>
    /// Only its presence is checked, in UpdateScoreMultiplier; the multiplier values themselves
    /// come from storageTower.
    /// </summary>
    private TowerScoreMHModule scoreModuleTower;
    //PlayerStorage

    private PlayerStorageTowerBase storageTower;
    /// <summary>
    /// Feeds the basement floor replay and the per-win basement round count; both are skipped while
    /// the basement is inactive.
    /// </summary>
    private BasementPlayerStorage storageBasementTower;
    private PlayerDaysPlayedBase playerDaysPlayed;

    /// <summary>
    /// Whether this is set decides if SendAchievementEvent publishes at once or defers the event.
    /// </summary>
    private AchievementManager achievementManager;
    //DaysPlayed
    private DashboardEventsManager dashboardEventsManager;

    /// <summary>
    /// Guards the Facebook achievement so that the first of session start or login user data sends
    /// it and later ones do nothing.
    /// </summary>
    protected bool loggedInFacebook;

    /// <summary>
    /// Makes the start-up replay run once; cleared by ResetDeviceFlags so that the next provider or
    /// document event can replay again.
    /// </summary>
    private bool startAchievementsSend;

    /// <summary>
    /// Publishes itself as the StatsManagerTower provider before subscribing, so listeners for that
    /// request can reach this instance.
    /// </summary>
    public StatsManagerTower(AchievementMHModule achievementModule)
    {
        scoreModuleTower = BelriLin.GetMHModule<TowerScoreMHModule>();
        EventBus.Instance.Publish(
            new StickyChannel.ProviderRequestAsync<StatsManagerTower>(this)
        );
        AddListeners();
    }

    /// <summary>
    /// Each provider handler stores its instance and then calls SendAchievements, so whichever
    /// dependency arrives last triggers the start-up replay.
    /// </summary>
    protected void AddListeners()
    {

        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<CILManager>>(this, e =>
        {
            cil = e.instance;
            SendAchievements();
        });  

         // A document update swaps in the manager carried by the event, which can make cil active
         // and let a pending start-up replay run.
         EventBus.Instance.AddListener<CilEventChannel.AfterDocumentUpdate>(this, ev =>
        {
            cil = ev.cilManager;
            SendAchievements();
        });
             
        EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
        EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtStopGame);
        EventBus.Instance.AddListener<GameChannel.NewGameSinglePlayerPressed>(this, AtNewGamePressed);
        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>>(this,e=>
        {
             storageTower = e.instance;
             SendAchievements();
        });
        
        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BasementPlayerStorage>>(this,e=>
        {
             storageBasementTower = e.instance;
             SendAchievements();
        });
        
        EventBus.Instance.AddListener<NavigationChannelTournament.TournamentRoundStart>(this, AtTournamentRoundStart);
        EventBus.Instance.AddListener<NavigationChannelTournament.TournamentRoundEnd>(this, AtTournamentRoundEnd);
        EventBus.Instance.AddListener<CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Magic>>(this, AtUpdateMagicQuantity);
        EventBus.Instance.AddListener<CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Reshuffle>>(this, AtUpdateReshuffleQuantity);
        EventBus.Instance.AddListener<AchievementChannel.UnlockedAchievementsChanged>(this, AtUnlockedAchievementsChanged);
        EventBus.Instance.AddListener<FacebookChannel.SessionStart>(this, AtFacebookSessionStart);
        EventBus.Instance.AddListener<FacebookChannel.LoginUserData>(this, AtFacebookLogin);          
        EventBus.Instance.AddListener<PlayerPropertiesChannel.NewScoreAllTimeHigh>(this, AtNewScoreAllTimeHigh);
        EventBus.Instance.AddListener<PlayerPropertiesChannel.NewRoundAllTimeHigh>(this, AtNewRoundAllTimeHight);
        EventBus.Instance.AddListener<PlayerPropertiesChannel.NewRankAllTimeHigh>(this, AtNewRankAllTimeHigh);
        EventBus.Instance.AddListener<PlayerPropertiesChannel.DaysPlayedIncreased>(this, AtNewDaysPlayed);  
        
        
        //daily rewards
        EventBus.Instance.AddListener<CurrenciesChannel.UpdateCustomCurrency>(this, AtUpdateCustomCurrency);
        
        
        //Basement
        EventBus.Instance.AddListener<BasementChannel.NewBestFloorReached>(this, AtNewBestFloorReached);
        
        //MH module
        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<AchievementManager>>(this,e=>
        {
            achievementManager = e.instance;
            SendAchievements();
        });  
        
        //DaysPlayed
        
        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<PlayerDaysPlayedBase>>(this,e=>
        {
             playerDaysPlayed = e.instance;
             SendAchievements();
        });
        
        // Clearing the flag only allows another replay; nothing is sent until a later provider or
        // document event calls SendAchievements.
        EventBus.Instance.AddListener<CilEventChannel.ResetDeviceFlags>(this, e =>
        {
            startAchievementsSend = false;
        });
        
        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<DashboardEventsManager>>(this, ev =>
        {
            dashboardEventsManager = ev.instance;
        });
    }
    
    /// <summary>
    /// No-op when there is no board bus, such as before the first StartGame.
    /// </summary>
    protected void AddBoardListeners()
    {
        if (solitaireBoardBus != null)
        {
            solitaireBoardBus.AddListener<BoardChannel.UndoActionEventValid>(this, AtUndoActionEventValid );
            solitaireBoardBus.AddListener<Jalbelio.BoardV2.BoardV2Channel.ScoreUpdateEvent>(this, AtScoreUpdatedEvent);
        }
    }

    protected void RemoveBoardListeners()
    {
        if (solitaireBoardBus != null )
        {
            // Drops every listener this object owns on the board bus, both undo and score.
            solitaireBoardBus.RemoveAllListeners(this);
        }
    }

    
    /// <summary>
    /// Removes everything registered with this as owner, including deferred achievement listeners
    /// added by SendAchievementEvent.
    /// </summary>
    void OnDestroy()
    {
        EventBus.Instance.RemoveAllListeners(this);
        if (solitaireBoardBus != null )
        {
            solitaireBoardBus.RemoveAllListeners(this);
        }
    }
    
    //SEND ACHIEVEMENT EVENT
    private void SendAchievementEvent(AchievementChannel.AchievementConditionChanged ev)
    {
        if (achievementManager != null)
        {
            EventBus.Instance.Publish(ev);
        }
        else
        {
            this.Log("Sending event " + ev.condition + " when manager is ready!");
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<AchievementManager>>(this, e =>
            {
                EventBus.Instance.Publish(ev);
            });  
        }
    }
    
    //START GAME
    protected void AtStartGame(GameChannel.StartGame e)
    {
        // The bus comes with the event, so board listeners are attached per game after the
        // reference is replaced.
        solitaireBoardBus = e.boardBus;
        AddBoardListeners();
    }
    
    protected void AtStopGame(GameChannel.StopGame e)
    {
        try
        {
            RemoveBoardListeners();
            solitaireBoardBus = null;
        }
        catch (Exception exception)
        {
            
            Debug.LogException(exception);
        }
    }

    private void AtTournamentRoundStart(NavigationChannelTournament.TournamentRoundStart e)
    {
    }

    /// <summary>
    /// Updates round, floor, streak and multiplier stats once per finished round. A PreReshuffle
    /// result counts as nothing and returns before any stat changes. Win and lose are tested
    /// separately, so a result answering true to both would apply both branches in that order.
    /// </summary>
    private void AtTournamentRoundEnd(NavigationChannelTournament.TournamentRoundEnd e)
    {
        bool skipWin = e.gameResult.GetResult() == ResultType.PreReshuffle;
        if (skipWin)
        {
            return;
        }

        // Example: 7 rounds stored gives 8, and SetTotalRoundsPlayed publishes (8, 7) before
        // storing 8.
        int roundsPlayed = storageTower.TotalRoundsPlayed + 1;
        SetTotalRoundsPlayed(roundsPlayed);

        if (e.gameResult.IsAnyWin())
        {
            
            // Example: 10 floors stored and the dashboard event active gives 12, so one win can
            // count two floors and SetTotalFloors publishes (12, 10).
            int floor = storageTower.TotalFloors + 1;
            if (dashboardEventsManager != null )
            {
                if (dashboardEventsManager.IsEventActive("the_elevator"))
                {
                    floor++;
                }
            }
            
            SetTotalFloors(floor);
            
            // if it is a win, increase basement win fas well
            if (storageBasementTower != null && storageBasementTower.IsActive())
            {
                // Written straight to the basement storage with no achievement event of its own.
                int newRound = storageBasementTower.totalRounds + 1;
                storageBasementTower.totalRounds = newRound;
            }

            // A win extends the win streak and resets the lose streak to zero; best streaks are
            // kept by the setters.
            int winStreak = storageTower.CurrentWinStreak + 1;
            SetCurrentWinStreak(winStreak, false);
            SetCurrentLoseStreak(0, false);
        }

        if (e.gameResult.IsAnyLose())
        {

            int loseStreak = storageTower.CurrentLoseStreak + 1;
            SetCurrentLoseStreak(loseStreak, false);
            SetCurrentWinStreak(0, false);
        }

        // Runs after every counted round, so the best multiplier is recorded at round end, not
        // when the multiplier itself changes.
        UpdateScoreMultiplier(false);
    }

    //WPCS
    private void AtUpdateMagicQuantity(CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Magic> e)
    {
        // Only spends from in-game use count, and each spend adds exactly one use whatever the
        // amount: a difference of -3 still adds 1.
        if (e.GetDifference() < 0 && e.source == CurrencyUpdateSource.InGame )
        {
            int usedMagicTimes = storageTower.TotalMagicUsed + 1;
            SetTotalMagicUsed(usedMagicTimes);
        }
    }

    private void AtUpdateReshuffleQuantity(CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Reshuffle> e)
    {
        // Same rule as magic: a negative in-game difference adds one use, gains and other sources
        // are ignored.
        if (e.GetDifference() < 0 && e.source == CurrencyUpdateSource.InGame )
        {
            int reshuffleUsedTimes = storageTower.TotalReshuffleUsed + 1;
            SetTotalReshuffleUsed(reshuffleUsedTimes);
        }
    }

    /// <summary>
    /// Each valid undo on the current board adds one; invalid undos never reach this handler.
    /// </summary>
    private void AtUndoActionEventValid(BoardChannel.UndoActionEventValid e)
    {
        int totalUndosUsed = storageTower.TotalUndoUsed + 1;
        SetTotalUndoUsed(totalUndosUsed);
    }

    /// <summary>
    /// The event's own data is not used; the stored lifetime sum is sent as the new value with 0 as
    /// the old value on every score update.
    /// </summary>
    private void AtScoreUpdatedEvent(Jalbelio.BoardV2.BoardV2Channel.ScoreUpdateEvent e)
    {
        AchievementChannel.AchievementConditionChanged ev = (
            new AchievementChannel.AchievementConditionChanged(
                storageTower.ScoreLifetimeSumMemory,
                0,
                AchievementCondition.LifetimeScore
            )
        );
        
        SendAchievementEvent(ev);
    }

    /// <summary>
    /// Pressing new game in single player is counted as giving up the current game.
    /// </summary>
    private void AtNewGamePressed(GameChannel.NewGameSinglePlayerPressed e)
    {
        int totalGaveUpTimes = storageTower.TotalGaveUp + 1;
        SetTotalGaveUp(totalGaveUpTimes);
    }

    private void AtUnlockedAchievementsChanged(AchievementChannel.UnlockedAchievementsChanged e)
    {
        // The count comes from the event and is stored only if it exceeds the stored one;
        // fromStartUp is passed through unchanged.
        SetTotalUnlockedItems(e.numberOfUnlockedAchievements, e.fromStartUp);
    }

    private void AtFacebookSessionStart(FacebookChannel.SessionStart e)
    {
        // Needs a connected session; the event is marked as a start-up one, unlike the login path
        // below.
        if (e.connected && !loggedInFacebook)
        {
            loggedInFacebook = true;
            AchievementChannel.AchievementConditionChanged ev = new AchievementChannel.AchievementConditionChanged(
                loggedInFacebook,
                AchievementCondition.LoggedInFacebook,
                fromStartUp: true
            );
            SendAchievementEvent(ev);
        }
    }

    private void AtFacebookLogin(FacebookChannel.LoginUserData e)
    {
        if (!loggedInFacebook)
        {
            loggedInFacebook = true;
            AchievementChannel.AchievementConditionChanged ev = new AchievementChannel.AchievementConditionChanged(
                loggedInFacebook,
                AchievementCondition.LoggedInFacebook
            );
            SendAchievementEvent(ev);
        }
    }

    /// <summary>
    /// New highs are forwarded as they come; storage for these values is not written here.
    /// </summary>
    private void AtNewScoreAllTimeHigh(PlayerPropertiesChannel.NewScoreAllTimeHigh e)
    {
        SendAchievementEvent(new AchievementChannel.AchievementConditionChanged(
            e.newScore, 
            e.oldScore, 
            AchievementCondition.HighestScore));
    }

    private void AtNewRoundAllTimeHight(PlayerPropertiesChannel.NewRoundAllTimeHigh e)
    {
        SendAchievementEvent(new AchievementChannel.AchievementConditionChanged(
            e.newRound, 
            e.oldRound, 
            AchievementCondition.ReachFloor));
    }

    private void AtNewRankAllTimeHigh(PlayerPropertiesChannel.NewRankAllTimeHigh e)
    {
        SendAchievementEvent(new AchievementChannel.AchievementConditionChanged(
            e.newRank, 
            e.oldRank, 
            AchievementCondition.RankReached));
    }

    private void AtNewDaysPlayed(PlayerPropertiesChannel.DaysPlayedIncreased e)
    {
        SendAchievementEvent(
            new AchievementChannel.AchievementConditionChanged(
            e.newDaysPlayed,
            e.oldDaysPlayed, 
            AchievementCondition.DaysPlayed)
            
        );
    }

    private void AtUpdateCustomCurrency(CurrenciesChannel.UpdateCustomCurrency e)
    {
        // Only positive quantities of the "multiplier" custom currency apply; they add to the
        // current multiplier, and the update event carries old, new and true.
        if (e.currencyQuantity > 0 && e.currencyType == "multiplier")
        {
            int oldScoreMultiplier = storageTower.ScoreMultiplier;
            storageTower.ScoreMultiplier += e.currencyQuantity;
            EventBus.Instance.Publish(
                new TowerChannel.MultiplierUpdated(oldScoreMultiplier, storageTower.ScoreMultiplier, true));            
        }
    }

    /// <summary>
    /// Records a new best multiplier when the current one exceeds it. The old best is read before
    /// SetMaxScoreMultiplier overwrites it. Example: best 3, current 5 stores 5 and sends (5, 3);
    /// current 3 or lower sends nothing.
    /// </summary>
    private void UpdateScoreMultiplier(bool fromStartUp)
    {
        if (storageTower != null && scoreModuleTower != null)
        {
            int curMulti = storageTower.ScoreMultiplier;
            int maxMulti = GetMaxScoreMultiplier();
            if (SetMaxScoreMultiplier(curMulti))
            {
                SendMaxScoreMultiplierAchievement(curMulti, maxMulti, fromStartUp);
            }
        }
    }
    
    
    //BASEMENT
    private void AtNewBestFloorReached(BasementChannel.NewBestFloorReached e)
    {
        // Basement highs are forwarded as events only; the basement's own best round is not
        // changed here.
        SetBasementFloorReached(e.newFloorReached);
    }

    /// <summary>
    /// Gate for the start-up replay: every listed dependency must be present and cil active.
    /// Achievement events therefore publish immediately during the replay, since the manager is
    /// already set.
    /// </summary>
    private void SendAchievements()
    {
        if (storageTower == null || storageBasementTower == null  || playerDaysPlayed == null || achievementManager == null  || cil == null || !cil.isActive)
        {
            return;
        }
        
        if ( ! startAchievementsSend)
        {
            startAchievementsSend = true;
            
            // The multiplier check runs before the replay, so a new best is stored first and the
            // replayed ScoreMultiplier value below already includes it.
            UpdateScoreMultiplier(true);
            
            UpdateAchievementsProgressForPlayer();
        }
    }
    
    /// <summary>
    /// Replays each stored stat as a start-up event with new and old values equal, so progress can
    /// be restored without counting as a change. Zero values are skipped.
    /// </summary>
    private void UpdateAchievementsProgressForPlayer()
    {   
        if (storageTower.ScoreAllTimeHigh != 0)
        {
            SendAchievementEvent(new AchievementChannel.AchievementConditionChanged(
                storageTower.ScoreAllTimeHigh, 
                storageTower.ScoreAllTimeHigh,
                AchievementCondition.HighestScore,
                fromStartUp: true            
                
            ));  
        }
        
        if (storageTower.ScoreLifetimeSumMemory != 0)
        {
            SendAchievementEvent(new AchievementChannel.AchievementConditionChanged(
                storageTower.ScoreLifetimeSumMemory, 
                storageTower.ScoreLifetimeSumMemory,
                AchievementCondition.LifetimeScore,
                fromStartUp: true            
            ));
        }

        if (storageTower.RoundAllTimeHigh != 0)
        {
            SendAchievementEvent(new AchievementChannel.AchievementConditionChanged(
                storageTower.RoundAllTimeHigh, 
                storageTower.RoundAllTimeHigh,
                AchievementCondition.ReachFloor,
                fromStartUp: true            
            ));
        }

        // Rank uses Int32.MaxValue rather than zero as its unset value.
        if (storageTower.RankAllTimeHigh != Int32.MaxValue)
        {
            SendAchievementEvent(new AchievementChannel.AchievementConditionChanged(
                storageTower.RankAllTimeHigh, 
                storageTower.RankAllTimeHigh,
                AchievementCondition.RankReached,
                fromStartUp: true            
            ));
        }

        if (GetMaxScoreMultiplier() > 0)
        {
            SendAchievementEvent(new AchievementChannel.AchievementConditionChanged(
                GetMaxScoreMultiplier(), 
                GetMaxScoreMultiplier(),
                AchievementCondition.ScoreMultiplier,
                fromStartUp: true            
            ));
        }

        if (GetTotalFloors() > 0)
        {
            SendAchievementEvent(new AchievementChannel.AchievementConditionChanged(
                GetTotalFloors(),
                GetTotalFloors(), 
                AchievementCondition.TotalFloors,
                fromStartUp: true            
            ));
        }

        if (GetTotalMagicUsed() > 0)
        {
            SendAchievementEvent(new AchievementChannel.AchievementConditionChanged(
                GetTotalMagicUsed(),
                GetTotalMagicUsed(), AchievementCondition.MagicUsed,
                fromStartUp: true            
            ));
        }

        if (GetTotalReshuffleUsed() > 0)
        {
            SendAchievementEvent(new AchievementChannel.AchievementConditionChanged(
                GetTotalReshuffleUsed(),
                GetTotalReshuffleUsed(), 
                AchievementCondition.ReshuffleUsed,
                fromStartUp: true            
            ));
        }

        if (GetTotalUndoUsed() > 0)
        {
            SendAchievementEvent(new AchievementChannel.AchievementConditionChanged(
                GetTotalUndoUsed(),
                GetTotalUndoUsed(), 
                AchievementCondition.UndoUsed,
                fromStartUp: true            
            ));
        }

        if (GetTotalRoundsPlayed() > 0)
        {
            SendAchievementEvent(new AchievementChannel.AchievementConditionChanged(
                GetTotalRoundsPlayed(),
                GetTotalRoundsPlayed(), 
                AchievementCondition.RoundsPlayed,
                fromStartUp: true            
            ));
        }

        if (GetTotalGaveUp() > 0)
        {
            SendAchievementEvent(new AchievementChannel.AchievementConditionChanged(
                GetTotalGaveUp(),
                GetTotalGaveUp(), 
                AchievementCondition.GaveUp,
                fromStartUp: true            
            ));
        }

        if (GetDaysPlayed() > 0)
        {
            SendAchievementEvent(new AchievementChannel.AchievementConditionChanged(
                GetDaysPlayed(),
                GetDaysPlayed(), 
                AchievementCondition.DaysPlayed,
                fromStartUp: true            
            ));
        }
        
        
        // GetBasementFloorReached returns -1 when the basement is inactive or should not send,
        // which fails this test. When it passes, the basement best is sent both as BasementFloor
        // and as ReachFloor, after the ReachFloor event already sent for the tower round high.
        if (GetBasementFloorReached() > 0)
        {
            SendAchievementEvent(new AchievementChannel.AchievementConditionChanged(
                GetBasementFloorReached(),
                GetBasementFloorReached(), 
                AchievementCondition.BasementFloor,
                fromStartUp: true            
            ));
            SendAchievementEvent(
                new AchievementChannel.AchievementConditionChanged(
                    GetBasementFloorReached(),
                    GetBasementFloorReached(), 
                    AchievementCondition.ReachFloor,
                    fromStartUp: true            
                    ));
        }

        if (GetTotalUnlockedItems() > 0)
        {
            SendAchievementEvent(new AchievementChannel.AchievementConditionChanged(
                GetTotalUnlockedItems(),
                GetTotalUnlockedItems(), 
                AchievementCondition.UnlockedItems,
                fromStartUp: true            
            ));
        }
    }
    
    #region Score


    public int GetMaxScoreMultiplier()
    {
        return storageTower.MaxScoreMultiplier;
    }

    /// <summary>
    /// True only when the value is strictly greater than the stored best; the != test adds nothing
    /// to the &gt; test. A true result means the store was updated.
    /// </summary>
    public bool SetMaxScoreMultiplier(int maxScoreMultiplier)
    {
        if (maxScoreMultiplier != storageTower.MaxScoreMultiplier && maxScoreMultiplier > storageTower.MaxScoreMultiplier)
        {
            storageTower.MaxScoreMultiplier = maxScoreMultiplier;
            return true;
        }

        return false;
    } 
    
    /// <summary>
    /// Callers pass the current multiplier as new and the previous best as old.
    /// </summary>
    private void SendMaxScoreMultiplierAchievement(int newMultiplier, int oldMultiplier, bool fromStartApp)
    {
        AchievementChannel.AchievementConditionChanged ev =
            new AchievementChannel.AchievementConditionChanged(
                newMultiplier,
                oldMultiplier,
                AchievementCondition.ScoreMultiplier,
                fromStartUp: fromStartApp
            );
        SendAchievementEvent(ev);
    }

    #endregion

    #region TotalFloors

    public int GetTotalFloors()
    {
        return storageTower.TotalFloors;
    }

    /// <summary>
    /// Raises only: an equal or smaller value is ignored without an event. The event is built
    /// before the store so its old value is the stored total.
    /// </summary>
    public void SetTotalFloors(int totalFloors)
    {
        if (storageTower.TotalFloors != totalFloors && totalFloors > storageTower.TotalFloors)
        {
            AchievementChannel.AchievementConditionChanged ev =
                new AchievementChannel.AchievementConditionChanged(
                    totalFloors,
                    storageTower.TotalFloors,
                    AchievementCondition.TotalFloors
                );
            SendAchievementEvent(ev);
            storageTower.TotalFloors = totalFloors;
        }
    }

    #endregion

    #region TotalMagicUsed

    public int GetTotalMagicUsed()
    {
        return storageTower.TotalMagicUsed;
    }

    public void SetTotalMagicUsed(int totalMagicUsed)
    {
        if (storageTower.TotalMagicUsed != totalMagicUsed && totalMagicUsed > storageTower.TotalMagicUsed)
        {
            AchievementChannel.AchievementConditionChanged ev =
            new AchievementChannel.AchievementConditionChanged(
                    totalMagicUsed,
                    storageTower.TotalMagicUsed,
                    AchievementCondition.MagicUsed
                );
            SendAchievementEvent(ev);
            storageTower.TotalMagicUsed = totalMagicUsed;
        }
    }

    #endregion

    #region TotalReshuffleUsed

    public int GetTotalReshuffleUsed()
    {
        return storageTower.TotalReshuffleUsed;
    }

    public void SetTotalReshuffleUsed(int totalReshuffleUsed)
    {
        if (storageTower.TotalReshuffleUsed != totalReshuffleUsed && totalReshuffleUsed > storageTower.TotalReshuffleUsed)
        {
            AchievementChannel.AchievementConditionChanged ev =
            new AchievementChannel.AchievementConditionChanged(
                    totalReshuffleUsed,
                    storageTower.TotalReshuffleUsed,
                    AchievementCondition.ReshuffleUsed
                );
            SendAchievementEvent(ev);
            storageTower.TotalReshuffleUsed = totalReshuffleUsed;
        }
    }

    #endregion
    
    #region BasementFloorReached
    
    
    /// <summary>
    /// Gives -1 instead of the best round when sending is not allowed, which callers treat as
    /// nothing to report.
    /// </summary>
    public int GetBasementFloorReached()
    {
        // this only sends to achievements when an update is being done from the tower achievements did not unlock for this cycle
        if (storageBasementTower.IsActive() && storageBasementTower.ShouldSendAchievements())
        {
            return storageBasementTower.bestRound;
        }

        return -1; 

    }

    /// <summary>
    /// Both events take the stored basement best as the old value, and the method does not compare
    /// or store newFloor.
    /// </summary>
    public void SetBasementFloorReached(int newFloor)
    {                        
        AchievementChannel.AchievementConditionChanged ev =
            new AchievementChannel.AchievementConditionChanged(
                newFloor,
                storageBasementTower.bestRound,
                AchievementCondition.BasementFloor
            );
        SendAchievementEvent(ev);        
        
        SendAchievementEvent(
        new AchievementChannel.AchievementConditionChanged(
            newFloor,
            storageBasementTower.bestRound,
            AchievementCondition.ReachFloor
        )
        );
    }

    #endregion
    
    #region TotalUndoUsed

    public int GetTotalUndoUsed()
    {
        return storageTower.TotalUndoUsed;
    }

    public void SetTotalUndoUsed(int totalUndoUsed)
    {
        if (storageTower.TotalUndoUsed != totalUndoUsed && totalUndoUsed > storageTower.TotalUndoUsed)
        {
            AchievementChannel.AchievementConditionChanged ev =
            new AchievementChannel.AchievementConditionChanged(
                    totalUndoUsed,
                    storageTower.TotalUndoUsed,
                    AchievementCondition.UndoUsed
                );
            SendAchievementEvent(ev);
            storageTower.TotalUndoUsed = totalUndoUsed;
        }
    }

    #endregion

    #region TotalRoundsPlayed

    public int GetTotalRoundsPlayed()
    {
        return storageTower.TotalRoundsPlayed;
    }

    public void SetTotalRoundsPlayed(int totalRoundsPlayed)
    {
        if (storageTower.TotalRoundsPlayed != totalRoundsPlayed &&
            totalRoundsPlayed > storageTower.TotalRoundsPlayed)
        {
            AchievementChannel.AchievementConditionChanged ev =
            new AchievementChannel.AchievementConditionChanged(
                    totalRoundsPlayed,
                    storageTower.TotalRoundsPlayed,
                    AchievementCondition.RoundsPlayed
                );
            SendAchievementEvent(ev);
            storageTower.TotalRoundsPlayed = totalRoundsPlayed;
        }
    }

    #endregion

    #region GaveUp

    public int GetTotalGaveUp()
    {
        return storageTower.TotalGaveUp;
    }

    public void SetTotalGaveUp(int totalGaveUp)
    {
        if (storageTower.TotalGaveUp != totalGaveUp && totalGaveUp > storageTower.TotalGaveUp)
        {
            AchievementChannel.AchievementConditionChanged ev =
            new AchievementChannel.AchievementConditionChanged(
                    totalGaveUp,
                    storageTower.TotalGaveUp,
                    AchievementCondition.GaveUp
                );
            SendAchievementEvent(ev);
            storageTower.TotalGaveUp = totalGaveUp;
        }
    }

    #endregion

    #region Unlocked

    public int GetTotalUnlockedItems()
    {
        return storageTower.TotalUnlockedItems;
    }

    public void SetTotalUnlockedItems(int totalUnlockedItems, bool fromStartUp)
    {
        if (storageTower.TotalUnlockedItems != totalUnlockedItems && totalUnlockedItems > storageTower.TotalUnlockedItems)
        {
            AchievementChannel.AchievementConditionChanged ev =
            new AchievementChannel.AchievementConditionChanged(
                    totalUnlockedItems,
                    storageTower.TotalUnlockedItems,
                    AchievementCondition.UnlockedItems,
                    fromStartUp: fromStartUp
                );
            SendAchievementEvent(ev);
            storageTower.TotalUnlockedItems = totalUnlockedItems;
        }
    }

    #endregion

    #region Win Streak

    public int GetCurrentWinStreak()
    {
        return storageTower.CurrentWinStreak;
    }

    /// <summary>
    /// The current streak is always overwritten, including resets to zero; the best streak is only
    /// raised.
    /// </summary>
    public void SetCurrentWinStreak(int newWinStreak, bool fromStartUp)
    {
        storageTower.CurrentWinStreak = newWinStreak;
        SetBestWinStreak(newWinStreak, fromStartUp);
    }

    public int GetBestWinStreak()
    {
        return storageTower.BestWinStreak;
    }

    /// <summary>
    /// Keeps a running maximum without sending an achievement event; fromStartUp is not read.
    /// </summary>
    public void SetBestWinStreak(int newWinStreak, bool fromStartUp)
    {
        if (storageTower.BestWinStreak != newWinStreak && newWinStreak > storageTower.BestWinStreak)
        {
            storageTower.BestWinStreak = newWinStreak;
        }
    }

    #endregion
    
    #region Lose Streak

    public int GetCurrenLoseStreak()
    {
        return storageTower.CurrentLoseStreak;
    }

    public void SetCurrentLoseStreak(int newLoseStreak, bool fromStartUp)
    {
        storageTower.CurrentLoseStreak = newLoseStreak;
        SetBestLoseStreak(newLoseStreak, fromStartUp);
    }

    public int GetBestLoseStreak()
    {
        return storageTower.BestLoseStreak;
    }

    public void SetBestLoseStreak(int newLoseStreak, bool fromStartUp)
    {
        if (storageTower.BestLoseStreak != newLoseStreak && newLoseStreak > storageTower.BestLoseStreak)
        {
            storageTower.BestLoseStreak = newLoseStreak;
        }
    }

    #endregion
    
    #region privateMethods

    /// <summary>
    /// Reads from the days-played provider, so it needs that provider before any call.
    /// </summary>
    public int GetDaysPlayed()
    {
        return playerDaysPlayed.GetDaysPlayed();
    }
    
    //FORCE PLAYER STATS
    public void ForceSetStatValue(bool newValue, AchievementCondition condition)
    {
    }

    /// <summary>
    /// Writes the value for the given condition straight into storage without publishing any event
    /// or comparing with the old value. Conditions without a branch here are ignored.
    /// Convert.ToInt32 throws an OverflowException for values outside the int range, before
    /// anything is stored for that condition.
    /// </summary>
    public void ForceSetStatValue(long newValue, AchievementCondition condition)
    {
        if (condition == AchievementCondition.ReachFloor)
        {
            storageTower.RoundAllTimeHigh = Convert.ToInt32(newValue);
        }

        if (condition == AchievementCondition.ScoreMultiplier)
        {
            storageTower.MaxScoreMultiplier = Convert.ToInt32(newValue);
        }

        if (condition == AchievementCondition.HighestScore)
        {
            storageTower.ScoreAllTimeHigh = newValue;
        }

        // The lifetime score is written to ScoreLifetimeSumCache, while the handlers and the
        // replay read ScoreLifetimeSumMemory.
        if (condition == AchievementCondition.LifetimeScore)
        {
            storageTower.ScoreLifetimeSumCache = newValue;
        }


        if (condition == AchievementCondition.TotalFloors)
        {
            storageTower.TotalFloors = Convert.ToInt32(newValue);
        }

        if (condition == AchievementCondition.MagicUsed)
        {
            storageTower.TotalMagicUsed = Convert.ToInt32(newValue);
        }

        if (condition == AchievementCondition.UnlockedItems)
        {
            storageTower.TotalUnlockedItems = Convert.ToInt32(newValue);
        }

        if (condition == AchievementCondition.RankReached)
        {
            storageTower.RankAllTimeHigh = Convert.ToInt32(newValue);
        }


        if (condition == AchievementCondition.UndoUsed)
        {
            storageTower.TotalUndoUsed = Convert.ToInt32(newValue);
        }

        if (condition == AchievementCondition.RoundsPlayed)
        {
            storageTower.TotalRoundsPlayed = Convert.ToInt32(newValue);
        }

        if (condition == AchievementCondition.GaveUp)
        {
            storageTower.TotalGaveUp = Convert.ToInt32(newValue);
        }

        // Days played lives in the days-played provider rather than in the tower storage.
        if (condition == AchievementCondition.DaysPlayed)
        {
            playerDaysPlayed.SetDaysPlayed(Convert.ToInt32(newValue));
        }
        

    }


    #endregion
}
