using Jalbelio.CIL;
using Jalbelio.Events;
using static Jalbelio.Events.DebugChannel;
using static Jalbelio.Events.PrivateChannel;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Framework;
using SimpleJSON;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps track of any game statistics - games played, won, time played etc.
/// Must be instantiated as gameobject with no parent.
/// </summary>
[DisallowMultipleComponent]
public class StatsManager : Jalbelio.Base.LanmeLia
{
    //games played
    protected int numPlayedGames;
    protected int numPlayedTournaments;
    protected const string keyTournamentsPlayed = "_tournamentsPlayed";

    //games won
    protected int tournamentWins;
    protected const string keyTournamentWins = "_tournamentWins";

    /// <summary>
    /// Property change events go on this separate bus, while debug values go to eventBus.
    /// </summary>
    public Jalbelio.Events.IEventBus myBus = EventBus.BusFactory();

    /// <summary>
    /// Used for MHLabels. The label funcs will read these and put into the labels.
    /// </summary>
    public class StatValueWithLabel
    {
        public string label;
        public long value;
        public bool isTime;
        /// <summary>
        /// used for tournament opponent amount of points to skip empty tournament opponent point display
        /// </summary>
        public bool canBeBlank;
        public int defaultValue;

        public StatValueWithLabel(string label, long value, bool isTime = false)
        {
            this.label = label;
            this.value = value;
            this.isTime = isTime;
        }
        /// <summary>
        /// Constructor for the CIL specific StatValueWithLabel
        /// </summary>
        public StatValueWithLabel(string label, long value, bool isTime, bool canBeBlank, int defaultValue)
        {
            this.label = label;
            this.value = value;
            this.isTime = isTime;
            this.canBeBlank = canBeBlank;
            this.defaultValue = defaultValue;
        }
    }

    #region public/unity methods
    /// <summary>
    /// Pretty self explanatory from function here
    /// Read the data, broadcast the events for other modules to get this info
    /// In case there is other module waiting to get this class trough request
    /// </summary>
    void Start()
    {
        base.Start();

        LoadData();

        // Announces this instance so anyone waiting through a provider request receives it.
        EventBus.Instance.Publish(new ProviderRequestAsync<StatsManager>(this));

        AddListeners();
    }

    /// <summary>
    /// Add all the listeners that are StatsManager need to know about
    /// </summary>
    protected virtual void AddListeners()
    {
        EventBus.Instance.AddListener<TournamentChannel.TournamentEnded>(this, (ev) =>
        {
            if (ev.userWon)
            {
                SetTournamentWins(GetTournamentWins() + 1);
            }
        });

        EventBus.Instance.AddListener<NavigationChannelTournament.TournamentRoundStart>(this, (ev) =>
        {
            // Each tournament round start counts as one played game.
            SetNumPlayedGames(numPlayedGames + 1);
        });

        EventBus.Instance.AddListener<TournamentChannel.TournamentStarted>(this, (ev) =>
        {
            // Local tournaments are not counted as played.
            if (ev.type != TournamentType.local)
            {
                SetTournamentsPlayed(GetTournamentsPlayed() + 1);
            }
        });

        EventBus.Instance.AddListener<Jalbelio.CIL.CilEventChannel.ResetDeviceFlags>(this, e =>
        {
            OverrideDataWithCILdata(e.newCilDocument);
        });
    }

    void OnDestroy()
    {
        EventBus.Instance.RemoveAllListeners(this);
    }
    #endregion public/unity methods

    #region data load/save

    /// <summary>
    /// Load data from player prefs
    /// </summary>
    protected virtual void LoadData()
    {
        LoadNumPlayedGames();
        LoadTournamentWins();
        LoadTournamentsPlayed();
    }

    /// <summary>
    /// Reset all the stats
    /// </summary>
    protected virtual void ResetData()
    {

    }
    #endregion data load/save/reset

    #region data get/set
    /// <summary>
    /// Override to give derived classes the possibility to serve new labels
    /// </summary>
    /// <returns>A list of all possible Label:Value pairs so anyone can read the info about this class and put it in labels</returns>
    public virtual List<StatValueWithLabel> GetDataDictionary()
    {
        return null;
    }

    #region played games

    public int GetNumPlayedGames()
    {
        return numPlayedGames;
    }

    public void SetNumPlayedGames(int numPlayedGames, bool saveOnDisk = true)
    {
        // Events and saves happen only on a real change, so setting the same value is a no-op.
        if (this.numPlayedGames != numPlayedGames)
        {
            PropertyUpdate<int> ev = new PropertyUpdate<int>();
            ev.oldValue = this.numPlayedGames;
            this.numPlayedGames = numPlayedGames;
            ev.newValue = this.numPlayedGames;
            ev.name = "numPlayedGames";
            myBus.Publish(ev);

            if (saveOnDisk)
            {
                SaveNumPlayedGames();
            }

            //Debugging purpose
            eventBus.Publish(new NumPlayedGames() { value = this.numPlayedGames });
        }
    }

    void LoadNumPlayedGames()
    {
        string sessionID = MHSessionID.Get();
        string prefKey = sessionID + "_numPlayedGames";
        // Loading does not save back to disk, since the value came from there.
        SetNumPlayedGames(MHPlayerPrefs.GetPref(prefKey, 0), false);
    }

    protected void SaveNumPlayedGames()
    {
        string sessionID = MHSessionID.Get();
        // Keys carry the session id so stats are kept separately per session.
        string prefKey = sessionID + "_numPlayedGames";
        MHPlayerPrefs.SetPref(prefKey, numPlayedGames);
    }

    /// <summary>
    /// CIL uses this to force the count to match server data
    /// </summary>
    /// <param name="numPlayedGames">Must mach server data</param>
    public void OverrideNumPlayedGames(int numPlayedGames)
    {
        // Sets the value without publishing a PropertyUpdate, so listeners are not told about the
        // server override.
        this.numPlayedGames = numPlayedGames;
        SaveNumPlayedGames();
    }

    #endregion played games

    #region tourney wins

    public int GetTournamentWins()
    {
        return tournamentWins;
    }

    public void SetTournamentWins(int tournamentWins, bool saveOnDisk = true)
    {
        // Negative counts are rejected with an exception, so a bad value from server data stops
        // the sync part-way through.
        if (tournamentWins < 0)
        {
            throw new UnityException("Trying to set negative tournament wins");
        }

        if (this.tournamentWins != tournamentWins)
        {
            PropertyUpdate<int> ev = new PropertyUpdate<int>();
            ev.oldValue = this.tournamentWins;
            this.tournamentWins = tournamentWins;
            ev.newValue = this.tournamentWins;
            ev.name = "tournamentWins";
            myBus.Publish(ev);

            if (saveOnDisk)
            {
                SaveTournamentWins();
            }

            //Debugging purpose
            eventBus.Publish(new TournamentWins() { value = tournamentWins });
        }
    }

    void LoadTournamentWins()
    {
        string sessionID = MHSessionID.Get();
        SetTournamentWins(MHPlayerPrefs.GetPref(sessionID + keyTournamentWins, 0), false);
    }

    protected void SaveTournamentWins()
    {
        string sessionID = MHSessionID.Get();
        MHPlayerPrefs.SetPref(sessionID + keyTournamentWins, tournamentWins);
    }
    #endregion tourney wins

    #region tourney played
    public int GetTournamentsPlayed()
    {
        return numPlayedTournaments;
    }

    public void SetTournamentsPlayed(int numPlayedTournaments, bool saveOnDisk = true)
    {
        if (numPlayedTournaments < 0)
        {
            throw new UnityException("Trying to set negative tournaments played");
        }

        if (this.numPlayedTournaments != numPlayedTournaments)
        {
            PropertyUpdate<int> ev = new PropertyUpdate<int>();
            ev.oldValue = this.numPlayedTournaments;
            this.numPlayedTournaments = numPlayedTournaments;
            ev.newValue = this.numPlayedTournaments;
            ev.name = "tournamentsPlayed";
            myBus.Publish(ev);

            if (saveOnDisk)
            {
                SaveTournamentsPlayed();
            }

            //Debugging purpose
            eventBus.Publish(new TournamentsPlayed() { value = numPlayedTournaments });
        }
    }

    void LoadTournamentsPlayed()
    {
        string sessionID = MHSessionID.Get();
        SetTournamentsPlayed(MHPlayerPrefs.GetPref(sessionID + keyTournamentsPlayed, 0), false);
    }

    protected void SaveTournamentsPlayed()
    {
        string sessionID = MHSessionID.Get();
        MHPlayerPrefs.SetPref(sessionID + keyTournamentsPlayed, numPlayedTournaments);
    }
    #endregion tourney played

    public int GetTournamentLosses()
    {
        // Derived from the two counters, so it can go negative if wins ever exceed played
        // tournaments.
        return GetTournamentsPlayed() - GetTournamentWins();
    }
    #endregion data get/set

    #region CIL
    /// <summary>
    /// Called by CILManager
    /// CIL fields come from a json, we override their values here
    /// </summary>
    void OverrideDataWithCILdata(CILDocument fromDocument)
    {
        // Failed or missing documents leave the local stats untouched.
        if (fromDocument == null || !fromDocument.success)
        {
            return;
        }

        // Each field is applied only when present; missing keys keep the local value.
        JSONNode customDataJSON = fromDocument.projectFields["custom_data"];
        if (customDataJSON != null)
        {
            JSONNode gamesPlayedJSON = customDataJSON["num_played_games"];
            if (gamesPlayedJSON != null)
            {
                OverrideNumPlayedGames(gamesPlayedJSON.AsInt);
            }

            JSONNode tourneysPlayedJSON = customDataJSON["num_played_tournaments"];
            if (tourneysPlayedJSON != null)
            {
                // Unlike games played, these go through the setters, so they publish events, save
                // to disk and throw on negatives.
                SetTournamentsPlayed(tourneysPlayedJSON.AsInt);
            }

            JSONNode tourneysWonJSON = customDataJSON["num_won_tournaments"];
            if (tourneysWonJSON != null)
            {
                SetTournamentWins(tourneysWonJSON.AsInt);
            }
        }
    }
    #endregion CIL
}
