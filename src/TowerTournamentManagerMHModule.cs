/*
 * At app start, creates a TowerTournamentManager and a PlayerStorageTowerCacheAndCIL and keeps
 * both in fields; the module does nothing else with either.
 */
using UnityEngine;
using Jalbelio.Events;
using AlraVex;
using System;
using Jalbelio.Leaderboard;
using Jalbelio.Tower;

[Serializable]
public class TowerTournamentManagerMHModule : BaseTournamentManagerMHModule
{
    #region Private Fields

    private TowerTournamentManager tournamentManager;
    private PlayerStorageTowerCacheAndCIL storageManager;
    
    #endregion

    #region Unity Methods

    public override void AtStartApp()
    {
        tournamentManager = new TowerTournamentManager();
        tournamentManager.ToString();
        
        storageManager = new PlayerStorageTowerCacheAndCIL();
        storageManager.ToString();
    }
    #endregion
}
