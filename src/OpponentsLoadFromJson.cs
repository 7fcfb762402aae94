/*
 * Supplies computer opponents from the opponents_gender resource, either through the SQLite helper
 * or straight from the parsed JSON. Awake opens the database and draws five opponents, which marks
 * those rows used. LoadOpponentsJson inserts every JSON entry into the database. The static
 * getOpponents ignores the database and picks random entries that have an avatar.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;
using Jalbelio.Base;
using AlraVex;
using SimpleJSON;

public class OpponentsLoadFromJson : LanmeLia
{
	// The database 
	public OpponentsDBHelper dbHelper;

	private static string LOG_LOCATION = "LoadOpponentsFromJson ";
	public static string DB_NAME = "opponents.db";

	/// <summary>
	/// Parsed once on first use and kept for the rest of the run, shared by all instances.
	/// </summary>
	private static JSONArray bigJsonAllOpponents;
	
	public void Awake()
	{
		dbHelper = new OpponentsDBHelper (DB_NAME);

		dbHelper.getOpponents (5);

	}

	private void LoadOpponentsJson()
	{
		var jsontextAsset=(TextAsset)Resources.Load("opponents_gender",typeof(TextAsset));
		// A missing resource is only logged, and nothing is inserted.
		if(jsontextAsset==null)
			
		{
			Logger.Info (LOG_LOCATION + "file not loaded");
		}
		else
		{
			Logger.Info (LOG_LOCATION + "File Exists");
			Logger.Info( jsontextAsset.text);
			ProcessJson(jsontextAsset.text);
			Logger.Info (LOG_LOCATION + "insertions made "+dbHelper.countInsertions);
		}


	}
	


	/// <summary>
	/// Expects a top-level array of objects with name, facebook_id, country_id, bundle and gender.
	/// HasAvatar and the bundle flag both come from bundle, and gender is cast from its int.
	/// </summary>
	private void ProcessJson(string data)
	{
				
		var arrayPlayer = JSON.Parse(data);

		JSONArray opponentsList = arrayPlayer.AsArray;

		Logger.Info (LOG_LOCATION + "json objects in file " + opponentsList.Count.ToString());
		
		for (int i = 0; i < opponentsList.Count; i++)
		{
			JSONNode playerNode = opponentsList[i];
			
			Player p = new Player();
			
			
			p.SetFirstName( (string)playerNode["name"]);
			p.SetFacebookId(((string)playerNode["facebook_id"]));
			p.SetCountry((playerNode["country_id"].AsInt));
			p.SetHasAvatar((playerNode["bundle"].AsBool));
			p.SetUseCount(0);
			p.gameData.SetBundle(playerNode["bundle"].AsBool);
			p.SetGender((Player.Gender)playerNode["gender"].AsInt);
			
			Logger.Info (((string)playerNode["name"]) +" Loaded from json ");
			
			dbHelper.AddPlayer(p);
			
			
		}
	}
	
	public static List<Player> getOpponents(int maxOpponents)
	{
		// Init result list
		List<Player> resultList = new List<Player>();
		
		// Init list and load on-demand
		if (bigJsonAllOpponents == null)
		{
			var jsonAllOpponentsText=(TextAsset)Resources.Load("opponents_gender", typeof(TextAsset));
			bigJsonAllOpponents= JSON.Parse(jsonAllOpponentsText.text).AsArray;
			// Only the text asset is released, and the parsed array stays cached.
			Resources.UnloadAsset(jsonAllOpponentsText);
		}
		
		while (resultList.Count < maxOpponents)
		{
			// Get a random one
			int randJsonIndex = UnityEngine.Random.Range(0, bigJsonAllOpponents.Count);
			JSONNode playerNode = bigJsonAllOpponents[randJsonIndex];
			
			// Convert it to Player
			Player p = new Player();
			p.SetFirstName( (string)playerNode["name"]);
			p.SetFacebookId(((string)playerNode["facebook_id"]));
			p.SetCountry((playerNode["country_id"].AsInt));
			p.SetHasAvatar((playerNode["bundle"].AsBool));
			p.SetUseCount(0);
			p.gameData.SetBundle(playerNode["bundle"].AsBool);
			p.SetGender((Player.Gender)playerNode["gender"].AsInt);


			// Add Random player if he has an avatar.
			if (p.HasAvatar())
			{
				resultList.Add(p);
			}
			
		}
		return resultList;
		
	}
}
