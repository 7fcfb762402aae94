/*
 * Keeps one record per leaderboard type, holding a version, the last reward version viewed and the
 * active dashboard event bundle, as a JSON array under "leaderboard_data" in the current
 * document's custom data. Every read parses the document afresh into LeaderboardCILData entries.
 * Every write edits such a parsed list, serialises it again, appends stored entries whose type no
 * longer parses, and publishes a CustomDataUpdated event instead of writing the document directly.
 * The CIL manager and dashboard events manager arrive through sticky provider events after
 * construction; until then reads return empty lists or defaults. A getter that finds no entry for
 * a type also asks for an older custom-data key to be removed.
 */
using System;
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.CIL;
using Jalbelio.DashboardEvents;
using Jalbelio.Events;
using Jalbelio.Leaderboard;
using SimpleJSON;
using UnityEngine;

public class TowerLeaderboardCILData : BelriLin
{
	/// <summary>
	/// One parsed record; -1 and the empty string are the defaults used when no value is set.
	/// </summary>
	private class LeaderboardCILData

	{
		public LeaderboardTypes.Types type;

		public int version = -1;

		public int lastRewardVersion = -1;

		public string activeEvent = string.Empty;
    }

	private const string dataKey = "leaderboard_data";

	private const string typesArrayKey = "types_array";

	private const string typeKey = "type";

	private const string versionKey = "version";

	private const string lastRewardVersionKey = "last_reward_version";

	private const string activeEventKey = "active_event";

	protected CILManager cilManager;

	protected DashboardEventsManager dashboardEventsManager;

    public TowerLeaderboardCILData()
    {
        AttachListeners();
    }

    private void AttachListeners()
    {
        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<CILManager>>(this, delegate (StickyChannel.ProviderRequestAsync<CILManager> e)
        {
            cilManager = e.instance;
        });
        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<DashboardEventsManager>>(this, delegate (StickyChannel.ProviderRequestAsync<DashboardEventsManager> ev)
        {
            dashboardEventsManager = ev.instance;
        });
    }

    /// <summary>
    /// Returns the functionality bundle only when an event exists and its status is Active;
    /// otherwise it returns the empty string.
    /// </summary>
    private string GetActiveDashboardEventBundle()
    {
        string result = string.Empty;
        if (dashboardEventsManager == null || dashboardEventsManager.GetActiveEvent() == null || dashboardEventsManager.GetActiveEventStatus() != DashboardEvent.Status.Active)
        {
            result = string.Empty;
        }
        else
        {
            result = dashboardEventsManager.GetActiveEvent().functionalityBundle;
        }
        return result;
    }

    private List<LeaderboardCILData> GetCurrentDataFromCIL()
    {
        // Returns an empty list when the manager, document or fields are missing. Each call builds
        // a new list, so edits change only the caller's copy until they are published.
        List<LeaderboardCILData> list = new List<LeaderboardCILData>();
        if (cilManager != null && cilManager.currentDocument != null && cilManager.currentDocument.projectCustomDataFields != null)
        {
            JSONNode jSONNode = cilManager.currentDocument.projectCustomDataFields["leaderboard_data"];
            // An entry whose type name does not parse is skipped with a logged error; the other
            // entries are kept.
            try
            {
                // The outer catch keeps entries parsed before a failure and logs the error.
                if (jSONNode != null && jSONNode["types_array"] != null)
                {
                    foreach (JSONNode item in jSONNode["types_array"].AsArray)
                    {
                        LeaderboardCILData leaderboardCILData = new LeaderboardCILData();
                        try
                        {
                            // The type name is matched case-insensitively.
                            leaderboardCILData.type = (LeaderboardTypes.Types)Enum.Parse(typeof(LeaderboardTypes.Types), item["type"], true);
                        }
                        catch (Exception parseEx)
                        {
                            Logger.Error("Could not load leaderboard data from CIL : " + parseEx.Message);
                            // An unknown type skips only that entry; AddUnparsedStoredEntries
                            // keeps such raw entries when saving.
                            continue;
                        }
                        leaderboardCILData.version = item["version"].AsInt;
                        leaderboardCILData.lastRewardVersion = item["last_reward_version"].AsInt;
                        leaderboardCILData.activeEvent = item["active_event"].Value;
                        list.Add(leaderboardCILData);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Could not load leaderboard data from CIL : " + ex.Message);
            }
        }
        return list;
    }

    private bool IsLdbTypeInCILData(LeaderboardTypes.Types ldbType)
    {
        // Parses the whole document on every call, so each getter below parses it twice.
        foreach (LeaderboardCILData item in GetCurrentDataFromCIL())
        {
            if (item.type == ldbType)
            {
                return true;
            }
        }
        return false;
    }

    private JSONClass GetLeaderboardCILDataJSON(List<LeaderboardCILData> ldbData)
    {
        JSONClass jSONClass = new JSONClass();
        JSONArray jSONArray = new JSONArray();
        foreach (LeaderboardCILData ldbDatum in ldbData)
        {
            // Numbers are written as strings, matching the AsInt reads in GetCurrentDataFromCIL.
            JSONNode jSONNode = JSON.Parse("{}");
            jSONNode.Add("type", new JSONData(ldbDatum.type.ToString()));
            jSONNode.Add("version", new JSONData(ldbDatum.version.ToString()));
            jSONNode.Add("last_reward_version", new JSONData(ldbDatum.lastRewardVersion.ToString()));
            jSONNode.Add("active_event", new JSONData(ldbDatum.activeEvent));
            jSONArray.Add(jSONNode);
        }
        // Stored entries whose type does not parse are appended unchanged after the known ones, so
        // a save does not drop types this build cannot read.
        AddUnparsedStoredEntries(jSONArray);
        jSONClass.Add("types_array", jSONArray);
        return jSONClass;
    }

    private void AddUnparsedStoredEntries(JSONArray jSONArray)
    {
        // Adds nothing when there is no document, fields or array.
        if (cilManager == null || cilManager.currentDocument == null || cilManager.currentDocument.projectCustomDataFields == null)
        {
            return;
        }
        JSONNode jSONNode = cilManager.currentDocument.projectCustomDataFields["leaderboard_data"];
        if (jSONNode == null || jSONNode["types_array"] == null)
        {
            return;
        }
        foreach (JSONNode item in jSONNode["types_array"].AsArray)
        {
            try
            {
                Enum.Parse(typeof(LeaderboardTypes.Types), item["type"], true);
            }
            catch (Exception)
            {
                // The raw node is added, keeping all of its fields as stored.
                jSONArray.Add(item);
            }
        }
    }

    public void SaveCurrentDataInCIL(LeaderboardTypes.Types ldbType, int version, bool switchingLeaderboardType)
    {
        // Only switchingLeaderboardType decides the update flag passed with the published data.
        bool updateFromServer = false;
        string activeDashboardEventBundle = GetActiveDashboardEventBundle();
        if (switchingLeaderboardType)
        {
            updateFromServer = true;
        }
        List<LeaderboardCILData> currentDataFromCIL = GetCurrentDataFromCIL();
        // An existing entry gets a new version and event but keeps its lastRewardVersion, while a
        // new entry starts with -1 there.
        if (IsLdbTypeInCILData(ldbType))
        {
            foreach (LeaderboardCILData item in currentDataFromCIL)
            {
                if (item.type == ldbType)
                {
                    item.version = version;
                    item.activeEvent = activeDashboardEventBundle;
                    break;
                }
            }
        }
        else
        {
            LeaderboardCILData leaderboardCILData = new LeaderboardCILData();
            leaderboardCILData.type = ldbType;
            leaderboardCILData.version = version;
            leaderboardCILData.lastRewardVersion = -1;
            leaderboardCILData.activeEvent = activeDashboardEventBundle;
            currentDataFromCIL.Add(leaderboardCILData);
        }
        // The save is published rather than written, so the document changes only when a handler
        // applies the event.
        EventBus.Instance.Publish(new CilEventChannel.CustomDataUpdated("leaderboard_data", GetLeaderboardCILDataJSON(currentDataFromCIL), updateFromServer));
    }

    /// <summary>
    /// Returns the stored bundle for the type, or the empty string when there is no entry or an
    /// exception occurs; with no entry it also removes "current_leaderboard_data" if that key is
    /// present.
    /// </summary>
    public string GetLastActiveEventBundleFromCIL(LeaderboardTypes.Types ldbType)
    {
        try
        {
            if (IsLdbTypeInCILData(ldbType))
            {
                foreach (LeaderboardCILData item in GetCurrentDataFromCIL())
                {
                    if (item.type == ldbType)
                    {
                        return item.activeEvent;
                    }
                }
            }
            else
            {
                RemoveOldLeaderboardDataFromCIL("current_leaderboard_data");
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("GetLastActiveEventBundleFromCIL: " + ex);
            return string.Empty;
        }
        return string.Empty;
    }

    /// <summary>
    /// Same lookup as above, but returns the stored version, or -1 when there is no entry or an
    /// exception occurs.
    /// </summary>
    public int GetLastLeaderboardVersionFromCIL(LeaderboardTypes.Types ldbType)
    {
        try
        {
            if (IsLdbTypeInCILData(ldbType))
            {
                foreach (LeaderboardCILData item in GetCurrentDataFromCIL())
                {
                    if (item.type == ldbType)
                    {
                        return item.version;
                    }
                }
            }
            else
            {
                RemoveOldLeaderboardDataFromCIL("current_leaderboard_data");
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("GetLastActiveEventBundleFromCIL: " + ex);
            return -1;
        }
        return -1;
    }

    /// <summary>
    /// Returns the last reward version viewed, or -1; with no entry it removes
    /// "tower_ldb_reward_version_viewed" if present.
    /// </summary>
    public int GetLdbLastRewardVersionViewed(LeaderboardTypes.Types ldbType)
    {
        try
        {
            if (IsLdbTypeInCILData(ldbType))
            {
                foreach (LeaderboardCILData item in GetCurrentDataFromCIL())
                {
                    if (item.type == ldbType)
                    {
                        return item.lastRewardVersion;
                    }
                }
            }
            else
            {
                RemoveOldLeaderboardDataFromCIL("tower_ldb_reward_version_viewed");
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("GetLdbLastRewardVersionViewed: " + ex);
            return -1;
        }
        return -1;
    }

    /// <summary>
    /// Unlike SaveCurrentDataInCIL, this always publishes with the flag set to true and leaves the
    /// version of an existing entry alone.
    /// </summary>
    public void SetLdbLastRewardVersionViewed(LeaderboardTypes.Types ldbType, int newVersion)
    {
        Logger.Info("SetLdbLastRewardVersionViewed: " + newVersion);
        List<LeaderboardCILData> currentDataFromCIL = GetCurrentDataFromCIL();
        if (IsLdbTypeInCILData(ldbType))
        {
            foreach (LeaderboardCILData item in currentDataFromCIL)
            {
                if (item.type == ldbType)
                {
                    item.lastRewardVersion = newVersion;
                    break;
                }
            }
        }
        else
        {
            LeaderboardCILData leaderboardCILData = new LeaderboardCILData();
            leaderboardCILData.type = ldbType;
            // A new entry takes newVersion as both its version and its lastRewardVersion.
            leaderboardCILData.version = (leaderboardCILData.lastRewardVersion = newVersion);
            // A new entry records the bundle of the event active at this moment.
            leaderboardCILData.activeEvent = GetActiveDashboardEventBundle();
            currentDataFromCIL.Add(leaderboardCILData);
        }
        EventBus.Instance.Publish(new CilEventChannel.CustomDataUpdated("leaderboard_data", GetLeaderboardCILDataJSON(currentDataFromCIL), true));
    }

    private void RemoveOldLeaderboardDataFromCIL(string keyToRemove)
    {
        // Publishes a removal only when the document exists and holds the key, so repeated calls
        // with no entry find nothing to remove.
        if (cilManager != null && cilManager.currentDocument != null && cilManager.currentDocument.projectCustomDataFields != null)
        {
            JSONNode jSONNode = cilManager.currentDocument.projectCustomDataFields[keyToRemove];
            if (jSONNode != null)
            {
                EventBus.Instance.Publish(new CilEventChannel.RemoveCustomData(keyToRemove, false));
            }
        }
    }
}
