/*
 * Keeps a SQLite table of preset opponent records. On a table update it loads them from the
 * bundled opponents_gender JSON resource. Later it hands out a random set of the rows flagged
 * HasAvatar = 1 as Player objects. UseCount marks rows that have been used, and
 * ResetUseCountForAll zeroes every count once the share of used rows reaches 90 percent.
 */
using System;
using System.Collections.Generic;
using SQLite4Unity3d;
using System.Linq;
using AlraVex;
using UnityEngine;
using SimpleJSON;

public class OpponentsTable : DBTableBase
{
    public class OpponentsSchema : DBSchemaBase
    {
        public string Name { get; set; }
        public string FacebookId { get; set; }
        public int Country { get; set; }
        public int HasAvatar { get; set; }
        public int UseCount { get; set; }
        public int Bundle { get; set; }
        public int Gender { get; set; }
    }

    /// <summary>
    /// Static; each constructor sets it to the schema class name "OpponentsSchema", and it is
    /// concatenated into every SQL statement below.
    /// </summary>
    private static string TableName;
    private static string LOG_LOCATION = "OpponentsDBHelper ";

    /// <summary>
    /// A reset happens once at least 90% of rows have a UseCount of at least
    /// MAX_OPPONENT_USE_COUNT, which is 1.
    /// </summary>
    private static float OPPONENT_USE_COUNT_RESET_THRESHOLD = 0.9f;
    private static int MAX_OPPONENT_USE_COUNT = 1;

    //---------------------------------

    public OpponentsTable(DBHelper dbHelper)
            : base(dbHelper)
    {
        TableName = typeof(OpponentsSchema).Name;
    }

    public override string GetTableName()
    {
        return TableName;
    }

    public override int GetVersion()
    {
        return 1;
    }

    public override void AtUpdate(int oldversion)
    {

        Logger.Info("OpponentsTable AtUpdate " + oldversion);
        // Reloads the opponent rows from the bundled JSON whatever oldversion is.
        LoadOpponentsJson();
    }

    private void LoadOpponentsJson() {
        TextAsset file = Resources.Load("opponents_gender", typeof(TextAsset)) as TextAsset;

        if (file == null)
        {
            Debug.LogError("OpponentsTable" + LOG_LOCATION + "file not loaded");
            return;
        }

        ProcessJson(file.text);
    }

    private void ProcessJson(string data)
    {
        List<OpponentsSchema> all = new List<OpponentsSchema>();

        JSONArray rawData = JSON.Parse(data).AsArray;
        
        Log("OpponentsTable", LOG_LOCATION + "json objects in file " + rawData.Count);

        for (int i = 0; i < rawData.Count; i++)
        {
            // Each array element becomes one row with UseCount 0, and HasAvatar and Bundle both
            // take the bundle flag as 1 or 0. country_id goes through Int32.Parse outside any try,
            // so a non-numeric value throws out of ProcessJson before InsertAll runs.
            var item = rawData[i].AsObject;
            // process json for OpponentsSchema
            all.Add(new OpponentsSchema()
            {
                Name = item["name"],
                FacebookId = item["facebook_id"],
                Country = Int32.Parse(item["country_id"]),
                HasAvatar = item["bundle"].AsBool ? 1 : 0, // check in game when actual avatars obtained
                UseCount = 0,
                Bundle = item["bundle"].AsBool ? 1 : 0,
                Gender = item["gender"].AsInt
            });
        }

        // Inserts every parsed row in one call and logs what InsertAll returns.
        Logger.Warn("OpponentsTable Insert all : " + dbHelper.InsertAll(all));
    }

    //------------------------------

    public void ClearDataBase()
    {
        dbHelper.Drop<OpponentsSchema>();
        Log("Opp", LOG_LOCATION + "table was cleared");
    }

    public List<Player> getOpponents(int maxOpponents)
    {
        List<Player> oppList = new List<Player>();
        // The query is enumerated inside the try, so an SQLiteException at any point is logged and
        // the players built so far are returned, possibly none.
        try
        {
            var query = GetDefaultQuery(maxOpponents);
            foreach (var opp in query)
            {
                Player tmpPlayer = new Player(opp);
                oppList.Add(tmpPlayer);
            }
        }
        catch (SQLiteException ex)
        {
            Logger.Error(LOG_LOCATION + "getOpponents failed " + ex.ToString());
        }
        return oppList;
    }

    private void IncrementUseCount(Player player)
    {
        try
        {
            int usecount = 1;
            // Sets UseCount to 1 for the matching FacebookId rather than adding to it, unlike the
            // list overload.
            string sqlString = "UPDATE " + TableName + " Set UseCount = " + usecount + " WHERE FacebookId = ?";
            dbHelper.Execute(sqlString, player.GetFacebookId());
        }
        catch (SQLiteException ex)
        {
            Logger.Exception(ex);
        }
    }

    private void IncrementUseCount(List<Player> players)
    {
        try
        {

            List<string> facebookIDs = new List<string>(players.Count);

            foreach (Player player in players)
            {
                facebookIDs.Add(player.GetFacebookId());
            }

            // Adds one ? placeholder per id, so three players give "IN (?,?,?)", with the ids
            // bound as parameters. Each matching row's UseCount grows by 1.
            string sqlString = "UPDATE " + TableName + " Set UseCount = UseCount + 1 WHERE FacebookId IN (" + String.Join(",", Enumerable.Repeat("?", facebookIDs.Count).ToArray()) + ")";
            dbHelper.Execute(sqlString, facebookIDs.Cast<object>().ToArray());
        }
        catch (SQLiteException ex)
        {
            Logger.Exception(ex);
        }
    }

    private IEnumerable<Opponents> GetDefaultQuery(int maxOpponents)
    {
        // Random order plus LIMIT returns up to maxOpponents rows with HasAvatar = 1. If fewer
        // such rows exist, fewer come back.
        string query = "select * from " + TableName + " where " + "HasAvatar = 1" + " order by random() limit " + maxOpponents;
        var query1 = dbHelper.Query<Opponents>(query);

        return query1;
    }

	public void ResetUseCountForAll()
	{
		try
		{
			Log("Opp", LOG_LOCATION + "trying to reset use count for all");
			// Example: with 100 rows of which 90 have a UseCount of 1 or more, the rate is 0.9 and
			// every UseCount is set to 0. With 89 used rows, the counts are kept.
			if (GetUseRate() >= OPPONENT_USE_COUNT_RESET_THRESHOLD)
			{
				string sqlString = "UPDATE " + TableName + " Set UseCount = " + 0;
				dbHelper.Execute(sqlString);
			}
		}
		catch (SQLiteException ex)
		{
			Logger.Exception(ex);
		}
	}

    private float GetUseRate()
    {
        int entriesInUse = 0;
        int entriesNotInUse = 0;

        var query1 = dbHelper.Query<Opponents>("select * from " + TableName);
        int i = 0;
        foreach (Opponents opp in query1)
        {
            i++;
            int useCount = opp.UseCount;
            int value = 1;

            if (useCount >= MAX_OPPONENT_USE_COUNT)
            {
                entriesInUse += value;
            }
            else
            {
                entriesNotInUse += value;
            }
        }

        Log("Opp", LOG_LOCATION + "entries count = " + i);

        // With an empty table this is 0f/0f, which is NaN. NaN >= 0.9 is false, so
        // ResetUseCountForAll resets nothing.
        float ret = (float)entriesInUse / (entriesInUse + entriesNotInUse);
        Log("Opp", LOG_LOCATION + "Use Rate = " + ret);
        return ret;
    }
}
