/*
 * Maps tracking parameter names to numbered Google Analytics custom dimension or metric slots.
 * GetType sorts a name into one of the two kinds from a fixed list. IsValid then looks the name up
 * in a table picked by build type: debug builds use the two flat development tables, and other
 * builds use the tables for the current project code. The tracker and the hit builder extensions
 * call IsValid before setting a slot, and they send a value only when it returns true.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public static class GoogleAnalyticsCustomDefinitions
{
    /// <summary>
    /// Chooses the slot kind; callers send dimension values as strings and metric values as
    /// numbers.
    /// </summary>
    public enum Type
    {
        Dimension,
        Metric
    }

    /// <summary>
    /// Returns true with the slot id when the chosen table holds the key, and type is set from
    /// GetType even when the result is false. Example: in a release build for HTSCN,
    /// "diamonds_balance" is a metric with id 5, while any debug build gives id 6 from
    /// customMetricsDev.
    /// </summary>
    public static bool IsValid(string paramKey, out int id, out Type type)
    {
        // GetType runs before any lookup and throws for names outside its list, so such a key
        // leaves IsValid as an exception instead of a false result.
        type = GetType(paramKey);
        if (Debug.isDebugBuild)
        {
            if (type == Type.Dimension && customDimensionsDev.ContainsKey(paramKey))
            {
                id = customDimensionsDev[paramKey];
                return true;
            }
            else if (type == Type.Metric && customMetricsDev.ContainsKey(paramKey))
            {
                id = customMetricsDev[paramKey];
                return true;
            }
        }
        else
        {
            // A project code with no entry in the outer table yields false for every key rather
            // than a lookup error.
            if (type == Type.Dimension && customDimensions.ContainsKey(ConfigManager.ConfigMain.projectCode) && customDimensions[ConfigManager.ConfigMain.projectCode].ContainsKey(paramKey))
            {
                id = customDimensions[ConfigManager.ConfigMain.projectCode][paramKey];
                return true;
            }
            else if (type == Type.Metric && customMetrics.ContainsKey(ConfigManager.ConfigMain.projectCode) && customMetrics[ConfigManager.ConfigMain.projectCode].ContainsKey(paramKey))
            {
                id = customMetrics[ConfigManager.ConfigMain.projectCode][paramKey];
                return true;
            }
        }

        // Keys that GetType classifies but the chosen table lacks, such as "ref" or "zone", end
        // here with id -1.
        id = -1;
        return false;
    }

    public static Type GetType(string paramKey)
    {
        // The name is lower-cased before matching, so its kind is decided regardless of case; any
        // name not listed below reaches the default branch and throws.
        switch (paramKey.ToLower())
        {
            case "event_slug":
            case "app_version":
            case "paying_status":
            case "abtest_version":
            case "ldb_type":
            case "user_label":
                return Type.Dimension;
            case "round_number":
            case "magic_balance":
            case "reshuffle_balance":
            case "piggybank_balance":
            case "diamonds_balance":
            case "ai_level":
            case "multiplier":
                return Type.Metric;
            case "ref":
            case "source_app":
            case "target_app":
            case "banner":
            case "banner_version":
            case "zone":
            case "www_request_status":
            case "connection_type":
                return Type.Dimension;
            case "media_source":
            case "campaign_name":
            case "cil_id":
                return Type.Dimension;

            default:
                throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Release dimension slots per project; a slot id holds only within its project, so
    /// "app_version" is 2 for HTChineseGoogle and 1 for HTSCN.
    /// </summary>
    static Dictionary<ProjectList.ProjectCode, Dictionary<string, int>> customDimensions = new Dictionary<ProjectList.ProjectCode, Dictionary<string, int>>()
    {
        { ProjectList.ProjectCode.HTChineseGoogle, new Dictionary<string, int>()
        {
            { "event_slug", 1 },
            { "app_version", 2 },
            { "paying_status", 3 },
            { "abtest_version", 4 },
            { "ldb_type", 5 },
            { "user_label", 6 },
        } },
        { ProjectList.ProjectCode.HTSCN, new Dictionary<string, int>()
        {
            { "app_version", 1 },
            { "paying_status", 2 },
            { "abtest_version", 3 },
        } },
        { ProjectList.ProjectCode.HTSPHIPP, new Dictionary<string, int>()
        {
            { "event_slug", 1 },
            { "app_version", 2 },
            { "paying_status", 3 },
            { "abtest_version", 4 },
            { "ldb_type", 5 },
            { "user_label", 6 },
        } },
    };

    /// <summary>
    /// Release metric slots per project; HTSCN has no reshuffle_balance slot and adds
    /// piggybank_balance and diamonds_balance, which moves ai_level to 3 and multiplier to 6.
    /// </summary>
    static Dictionary<ProjectList.ProjectCode, Dictionary<string, int>> customMetrics = new Dictionary<ProjectList.ProjectCode, Dictionary<string, int>>()
    {
        { ProjectList.ProjectCode.HTChineseGoogle, new Dictionary<string, int>()
        {
            { "round_number", 1 },
            { "magic_balance", 2 },
            { "reshuffle_balance", 3 },
            { "ai_level", 4 },
            { "multiplier", 5 },
        } },
        { ProjectList.ProjectCode.HTSCN, new Dictionary<string, int>()
        {
            { "round_number", 1 },
            { "magic_balance", 2 },
            { "ai_level", 3 },
            { "piggybank_balance", 4 },
            { "diamonds_balance", 5 },
            { "multiplier", 6 },
        } },
        { ProjectList.ProjectCode.HTSPHIPP, new Dictionary<string, int>()
        {
            { "round_number", 1 },
            { "magic_balance", 2 },
            { "reshuffle_balance", 3 },
            { "ai_level", 4 },
            { "multiplier", 5 },
        } },
    };

    /// <summary>
    /// Development tables used by every debug build, whatever the project code.
    /// </summary>
    static Dictionary<string, int> customDimensionsDev = new Dictionary<string, int>()
    {
        { "event_slug", 1 },
        { "app_version", 2 },
        { "paying_status", 3 },
        { "abtest_version", 4 },
        { "ldb_type", 5 },
        { "user_label", 6 },
    };

    /// <summary>
    /// Holds all seven metric names that GetType knows, so any of them resolves in a debug build.
    /// </summary>
    static Dictionary<string, int> customMetricsDev = new Dictionary<string, int>()
    {
        { "round_number", 1 },
        { "magic_balance", 2 },
        { "reshuffle_balance", 3 },
        { "ai_level", 4 },
        { "piggybank_balance", 5 },
        { "diamonds_balance", 6 },
        { "multiplier", 7 },
    };
}
