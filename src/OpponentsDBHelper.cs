/*
 * Wraps a SQLite connection to the Opponents table. Player objects are inserted as rows and drawn
 * back in random order as new Player objects, and each drawn row gets UseCount set to 1.
 * ResetUseCountForAll clears every UseCount once the share of used rows reaches 0.9. CreateDb must
 * run on a new file before inserts or queries, and onUpgrade drops and recreates the table.
 */
using UnityEngine;
using SQLite4Unity3d;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using Jalbelio.Base;
using AlraVex;

public class OpponentsDBHelper : BelriLin
{
	private SQLiteConnection _dbConnection;
	public static int DB_VERSION = 1;
	public int countInsertions = 0;

	/// <summary>
	/// Rows with a UseCount at or above this value count as used in the use rate.
	/// </summary>
	private static int MAX_OPPONENT_USE_COUNT = 1;
	private static float OPPONENT_USE_COUNT_RESET_THRESHOLD = 0.9f;
	
	private static string LOG_LOCATION = "OpponentsDBHelper ";
	
	public OpponentsDBHelper(string DatabaseName)
	{
		// Opens read-write and creates the file when it does not exist.
		_dbConnection = new SQLiteConnection(DatabaseName, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, false);
	}

	public void CreateDb() {
		_dbConnection.CreateTable<Opponents>();
	}
	
	public void onUpgrade(int oldVersion, int newVersion)
	{
		// Both version numbers are ignored, and every stored opponent is lost.
		_dbConnection.DropTable<Opponents>();
		_dbConnection.CreateTable<Opponents>();
	}

	/// <summary>
	/// Adds a player.
	/// </summary>
	/// <param name="player">Player.</param>
	public void AddPlayer(Player player)
	{
		Logger.Info(LOG_LOCATION + "Inserting "+player.GetFirstName()+" to db");

		// Boolean flags are stored as 1 or 0, and Id is left to the autoincrement key.
		_dbConnection.Insert(new Opponents{
						Name = player.GetFirstName(),
						FacebookId = player.GetFacebookId(),
						Country = player.GetCountry(),
						HasAvatar = player.HasAvatar() ? 1 : 0,
						UseCount = player.GetUseCount(),
						Bundle = (player.gameData.IsBundle()?1:0),
						Gender = (int)player.GetGender()
						});

		countInsertions ++;
	}

	/// <summary>
	/// Gets the opponents in random order.
	/// </summary>
	/// <returns>The opponents.</returns>
	/// <param name="maxOpponents">Max opponents.</param>
	public List<Player> getOpponents(int maxOpponents)
	{
		List<Player> playerList = new List<Player>();
		
		Logger.Info(LOG_LOCATION + "trying to get " + maxOpponents.ToString() + "opponents");
		
		// A SQLite failure is logged, and the players collected so far are returned, possibly
		// none.
		try
		{
			//get opponents from database
			IEnumerable<Opponents> opponentsList = GetDefaultQuery (maxOpponents);
			
			foreach (Opponents opponent in opponentsList) 
			{
				//convert opponent to player
				Player p = new Player (opponent);

				Logger.Info(LOG_LOCATION + p.ToString() + " " + p.GetFirstName() + " " + p.GetCountry() + " " +p.GetFacebookId() + " use count = "+p.GetUseCount()+" gender = " + p.GetGender());
				
				// add to the list
				playerList.Add (p);
				
				// increment use count in db
				IncrementUseCount(p);
			}
		}
		catch (SQLiteException e) 
		{
			Logger.Info(LOG_LOCATION + "getOpponents failed" + e.ToString());
		}
		
		return playerList;
		
	}

	private IEnumerable<Opponents> GetDefaultQuery(int maxOpponents)
	{
		// random() shuffles the whole table and limit caps the rows at maxOpponents, so a smaller
		// table returns all its rows.
		IEnumerable<Opponents> opponentsList = _dbConnection.Query<Opponents> ("select * from Opponents order by random() limit ?", maxOpponents);

		return opponentsList;

	}
	
	
	/// <summary>
	/// Update the specified tableName, name and newName.
	/// </summary>
	/// <param name="tableName">Table name.</param>
	/// <param name="name">Name.</param>
	/// <param name="newName">New name.</param>
	public void Update(string tableName,string name,string newName)
	{
		// Single quotes are doubled so the table name stays inside its quotes, and null becomes an
		// empty name. Both names are bound as parameters, and every row whose Name equals name is
		// renamed.
		string safeTableName = tableName == null ? "" : tableName.Replace("'", "''");
		string sql   = "update '"+safeTableName+"' set Name = ? where Name = ?";
		_dbConnection.Execute(sql, newName, name);
		
		Logger.Info(LOG_LOCATION + "perform update");
	}

	/// <summary>
	/// Increments the use count.
	/// </summary>
	/// <param name="player">Player.</param>
	private void IncrementUseCount(Player player)
	{

		try
		{

			int incrementAmount = 1;
			
			// Writes the fixed value 1, equal to MAX_OPPONENT_USE_COUNT, rather than adding to the
			// old count. Every row with that FacebookId is marked.
			_dbConnection.Execute("UPDATE Opponents Set UseCount = ? WHERE FacebookId = ?", incrementAmount, player.GetFacebookId());
		}
		catch (SQLiteException e)
		{
			Logger.Exception(e);
		}
	}

	/// <summary>
	/// Resets the use count for all.
	/// </summary>
	public void ResetUseCountForAll()
	{
		try
		{
			Logger.Info(LOG_LOCATION + "trying to reset use count for all");


			// For example, 9 used rows out of 10 give 0.9, which triggers the reset.
			if(GetUseRate() >= OPPONENT_USE_COUNT_RESET_THRESHOLD)
			{
				_dbConnection.Execute("UPDATE Opponents Set UseCount = ?", 0);
			}

		}
		catch (SQLiteException e)
		{
			Logger.Exception(e);
		}
	}

	private float GetUseRate() {

		int zeroCount = 0;
		int maxCount = 0;
		IEnumerable<Opponents> opponentsList = _dbConnection.Query<Opponents> ("select * from Opponents");
		
		int entryCount = 0;

		
		foreach (Opponents opponent in opponentsList) 
		{
			entryCount ++;
			int useCount = opponent.UseCount;
			int incrementAmount = 1;

			if (useCount >= MAX_OPPONENT_USE_COUNT)
			{
				maxCount += incrementAmount;
			}
			else
			{
				zeroCount += incrementAmount;
			}

		}

		Logger.Info (LOG_LOCATION + "entries count = " + entryCount);
		// An empty table gives 0/0, which is NaN in float arithmetic. NaN fails the >= comparison,
		// so no reset happens.
		float useRate = ((float)maxCount) / ((float)(maxCount + zeroCount));
		Logger.Info (LOG_LOCATION + "Use Rate = " + useRate);
		return useRate;
	}

	public static string TryToGetFirstName(string name)
	{
		int indexOfSpace = name.IndexOf (" ");
		int indexOfHyphen = name.IndexOf ("-");
		// A space wins over a hyphen, and a separator at index 0 is ignored. "Mary-Ann Smith"
		// gives "Mary-Ann", "Jean-Luc" gives "Jean", and a name with neither is returned
		// unchanged.
		int indexOfFirstNameLastChar = indexOfSpace > 0 ? indexOfSpace : indexOfHyphen > 0 ? indexOfHyphen : 0;
		if (indexOfFirstNameLastChar > 0)
		{
			name = name.Substring (0, indexOfFirstNameLastChar);
		}
		return name;
	}


}
