/*
 * Builds the days-played backend named by player_days_played_backend, which is either "local" or
 * "cil"; any other value throws. Constructing the backend registers its event listeners and
 * provider, and the instance is not stored in a field.
 */
using System;
using System.Xml.Serialization;

using UnityEngine;
using Jalbelio.Framework.Modules;
using Jalbelio.PlayerStats.DaysPlayed;

[Serializable]
public class PlayerDaysPlayedMHModule : MHModule
{
    /// <summary>
    /// "local" is the default when the config does not override it.
    /// </summary>
    public MHModuleProperty player_days_played_backend = new MHModuleProperty("player_days_played_backend", "local");

    public override void AtStartApp()
    {
        PlayerDaysPlayedBase daysPlayedModel = null;

        switch (player_days_played_backend.AsString) {
        case "local":
            daysPlayedModel = new PlayerDaysPlayedLocal();
            break;
        case "cil":
            daysPlayedModel = new PlayerDaysPlayedCIL();
            break;
        default:
            throw new UnityException("Unknown PlayerDaysPlayed Manager type "+ player_days_played_backend.AsString);
        }

        daysPlayedModel.ToString();
    }
}
