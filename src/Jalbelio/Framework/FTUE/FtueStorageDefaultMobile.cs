/*
 * Tracks tutorial progress for each progress key as an integer step plus a finished flag, stored
 * through four overridable storage hooks that default to MHPlayerPrefs. GetStepFor loads each step
 * once into a cache. SetStepFor clamps the step between the key's default and its maxSteps entry,
 * saves the value and version, marks main finished at its top step, updates the cache and
 * publishes FtueStepUpdated. The constructor resets main when it is below its default and requests
 * the stats manager, whose arrival runs the migration of older stored steps. It also listens for
 * ResetDeviceFlags so CIL data can overwrite progress.
 */
using SimpleJSON;
using System;
using System.Collections.Generic;
using UnityEngine;
using Jalbelio.Events;
using static Jalbelio.Events.DebugChannel;
using Jalbelio.CIL;
using static Jalbelio.CIL.CilEventChannel;

// insures that the first interchangeble FTUE version = 4
// there were versions of FTUE key:value <0,3> before this with differend keys and different storage structure

namespace Jalbelio.Framework.FTUE
{
	public class FtueStorageDefaultMobile : Jalbelio.Base.BelriLin, IFtueStorage
	{
		public const int FTUE_TUTORIAL = 1;
		public const int FTUE_PRACTICE_GAME_PLAYED = 2;

		public const int UNDO_TUTORIAL_DONE = 2;

		public const string MAIN_PROGRESS = "main";
		public const string UNDO_TUTORIAL = "undo";

		/// <summary>
		/// Main and undo start at step 1; GetDefaultStep returns 0 for welcome_gift instead.
		/// </summary>
		int defaultStep = FTUE_TUTORIAL;
		/// <summary>
		/// Only keys listed here can be written, and each value is the highest step SetStepFor
		/// accepts for that key.
		/// </summary>
		Dictionary<string, int> maxSteps = new Dictionary<string, int>() {

			{ MAIN_PROGRESS,		FTUE_PRACTICE_GAME_PLAYED	},
			{ UNDO_TUTORIAL,		UNDO_TUTORIAL_DONE			},
			
			{ "welcome_gift",		3	}

		};

		/// <summary>
		/// Each prefix is joined with the progress key, so the main step is stored under
		/// ftue_4_val_main and its finished flag under ftue_4_fin_main.
		/// </summary>
		protected string keyValue 			= "ftue_4_val_";
		protected string keyValueVersion 	= "ftue_4_ver_";
		protected string keyFinished		= "ftue_4_fin_";
		protected string keyFinishedInVersion= "ftue_4_fin_ver_";

		protected Dictionary<string, int> cache;

		public FtueStorageDefaultMobile(){

			cache = new Dictionary<string, int>(1);
			if(GetStepFor(FtueStorageDefaultMobile.MAIN_PROGRESS) < GetDefaultStep()){
				Reset(FtueStorageDefaultMobile.MAIN_PROGRESS);
			}

			// The result is discarded; this call only registers for the stats manager, whose
			// arrival triggers the legacy migration.
			GetStatsManager();

			if(Debug.isDebugBuild){
				EventBus.Instance.Publish(new FTUEStep(){value = GetStepFor(FtueStorageDefaultMobile.MAIN_PROGRESS)});
			}

			// Only a successful document replaces progress, and it uses the document's ftue
			// project field.
			EventBus.Instance.AddListener<ResetDeviceFlags>(this, e => { if ( e.newCilDocument != null && e.newCilDocument.success ) { OverrideFtueDataWithCILdata( e.isFromIdentitySwitch, e.newCilDocument.projectFields["ftue"] ); } } );
		}
		
		public int GetStepFor(string progressKey = FtueStorageDefaultMobile.MAIN_PROGRESS){
			// A missing key is loaded from storage with its default step and then stays cached,
			// even for keys that are not in maxSteps.
			if(cache.ContainsKey(progressKey) == false)
				cache[progressKey] = StorageLoad(keyValue + progressKey, GetDefaultStep(progressKey));

			return cache[progressKey];
		}

		/// <summary>
		/// Sets the step for.
		/// </summary>
		/// <param name="newValue">New value.</param>
		/// <param name="progressKey">Ftue experience progress key. For example: main, wg, undo etc.</param>
		public void SetStepFor(int newValue, string progressKey = FtueStorageDefaultMobile.MAIN_PROGRESS, bool isFromOverwrite = false){

			// Unknown keys are ignored without any error.
			if(!GetMaxSteps().ContainsKey(progressKey)){
				return;
			}

			// For main, a request of 5 becomes 2 and a request of 0 becomes 1; if the clamped
			// value equals the current one, the method returns without saving or publishing.
			newValue = Mathf.Clamp(newValue, GetDefaultStep(progressKey), GetMaxSteps()[progressKey]);

			var originalValue = GetStepFor(progressKey);
			if(newValue == originalValue)
				return;

			StorageSave(keyValue 	+ progressKey, 	newValue);
			StorageSave(keyValueVersion + progressKey, 	GetVersion());
			
			// Reaching the top main step also records main as finished.
			if(progressKey == FtueStorageDefaultMobile.MAIN_PROGRESS && newValue >= GetMaxSteps()[progressKey]){
				SetFinished(true, FtueStorageDefaultMobile.MAIN_PROGRESS);
			}
			
			cache[progressKey] = newValue;

			// A listener that throws is only logged; storage and cache are already updated by this
			// point.
			try{
				EventBus.Instance.Publish(new FtueChannel.FtueStepUpdated(progressKey, originalValue, newValue, isFromOverwrite));
			}catch (Exception e){
				Debug.LogException(e);
			}


			if(Debug.isDebugBuild){

				Logger.Info("FTUE " + progressKey + " step new:" + newValue);

				EventBus.Instance.Publish(new FTUEStep(){value = newValue});
				

				// Only in debug builds does lowering main below its top step clear the finished
				// flag again.
				if(progressKey == FtueStorageDefaultMobile.MAIN_PROGRESS && newValue < GetMaxSteps()[progressKey])
					SetFinished(false, FtueStorageDefaultMobile.MAIN_PROGRESS);
			}
		}
		
		public byte GetVersion()
		{
			return 4;
		}

		public bool HasFinished(string progressKey = FtueStorageDefaultMobile.MAIN_PROGRESS)
		{
			// A missing flag loads as 0 and reads as not finished.
			return StorageLoad(keyFinished + progressKey, 0) == 1;
		}

		public int GetVersionInWhichFinished(string progressKey = FtueStorageDefaultMobile.MAIN_PROGRESS)
		{
			// Returns -1 when no finished flag was ever written.
			return StorageLoad(keyFinishedInVersion + progressKey, -1);
		}

		public void SetFinished(bool newValue, string progressKey = FtueStorageDefaultMobile.MAIN_PROGRESS){
			
			if(!GetMaxSteps().ContainsKey(progressKey)){
				return;
			}

			// The flag and the current version are written on every call, even when unchanged; the
			// event goes out only for true.
			StorageSave(keyFinished + progressKey, 	newValue ? 1 : 0);
			StorageSave(keyFinishedInVersion + progressKey, 	GetVersion());

			try{
				if(newValue)
					EventBus.Instance.Publish(new FtueChannel.FtueFinished(progressKey));
			}catch (Exception e){
				Debug.LogException(e);
			}
		}

		/// <summary>
		/// Previous FTUE storage process
		/// Check and update step if any, and remove legacy saves
		/// </summary>
		protected void CheckLegacySteps1To3(){

			// Older versions kept the step under the value from MHSessionID.Get() plus this
			// suffix; if that key is absent there is nothing to migrate.
			string ftueKey = MHSessionID.Get() + "_ftueStep";
			if(!StorageHas(ftueKey))
				return;


			// some weird bugged users who didn't get ftue cleared 
			if(GetStatsManager() != null && GetStatsManager().GetNumPlayedGames() > 0 && !HasFinished(MAIN_PROGRESS)){

				// This path marks main finished and returns before the try block, so the legacy
				// key is left in storage.
				Logger.Warn("Found and fixed previous bugged version - played games but still in ftue ");
				SetFinished(true);
				return;
			}

			try{

				// Step 10 maps to step 1, and 20 or 30 map to step 2 plus finished. Any other
				// value throws and is logged. In every case the finally block still deletes the
				// key, so this migration runs once.
				switch(StorageLoad(ftueKey, -1)){

					case 10:// FTUE_OVER_BUT_TUTORIAL_CLAIMED
						Logger.Warn("Found Previous version ftue step 10 - upgrade to " + FTUE_TUTORIAL);
						SetStepFor(FTUE_TUTORIAL);
						break;

					case 20:  // STEP_COMPLETED_IN_METAGAME_BUT_MAGIC_NOT_CLAIMED
					case 30:  // STEP_COMPLETED_IN_GAMEPLAY_BUT_MAGIC_NOT_CLAIMED
						Logger.Warn("Found Previous version ftue step 20/30 - upgrade to " + FTUE_PRACTICE_GAME_PLAYED);
						SetStepFor(FTUE_PRACTICE_GAME_PLAYED);
						SetFinished(true);
						break;

					default:
						throw new UnityException("Malformed ftue step found in previous 1-3 ftue versions");
				}


			}catch (Exception e){
				Debug.LogException(e);				
			}finally{
				// delete this legacy stored version
				StorageDelete(ftueKey);
			}
		}

		public void Reset(string progressKey = FtueStorageDefaultMobile.MAIN_PROGRESS){
			SetStepFor(GetDefaultStep(progressKey), progressKey);

			// Resetting main also zeroes the played-game, tournament and win counts. This needs
			// the stats manager to have arrived, because it is used here without a null check.
			if(progressKey == FtueStorageDefaultMobile.MAIN_PROGRESS){
				GetStatsManager().SetNumPlayedGames(0, true);
				GetStatsManager().SetTournamentsPlayed(0, true);
				GetStatsManager().SetTournamentWins(0, true);
			}
		}

		public virtual void OverrideFtueDataWithCILdata(bool isFreshInstallThisSession, JSONNode ftueData)
		{
			try
			{
				// Only a fresh install this session is overwritten; otherwise the saved progress
				// stays as it is.
				if (isFreshInstallThisSession)
				{
					// don't override saved values - open questions A/B testing
					#region A/B testing - open questions
					bool hasCILdata = false;
					if (ftueData != null && ftueData.AsArray != null && ftueData.AsArray.Count > 0)
						hasCILdata = true;

					Dictionary<string, int> steps = GetMaxSteps();

					// Without a non-empty array, one entry per maxSteps key is built at its top
					// step and marked completed, so every tracked progress starts finished.
					if (hasCILdata == false)
					{
						ftueData = JSON.Parse("{}");
						ftueData = new JSONArray();

						foreach (KeyValuePair<string, int> item in steps)
						{
							JSONClass newClass = new JSONClass();
							newClass.Add("ftue_progress_key", new JSONData(item.Key));
							newClass.Add("current_ftue_step", new JSONData(item.Value));
							newClass.Add("ftue_completed", new JSONData(true));
							ftueData.Add(newClass);
						}

						this.Log("FTUE data = " + ftueData.ToString());
					}
					#endregion

					foreach (JSONNode node in ftueData.Childs)
					{
						// The first malformed entry sets every key to its top step and finished,
						// then stops the loop; entries before it were already applied and are
						// overwritten.
						if (node == null || node["ftue_progress_key"] == null || node["current_ftue_step"] == null || node["ftue_completed"] == null)
						{
							// set default data if data is malformed
							foreach (KeyValuePair<string, int> item in steps)
							{
								SetStepFor(item.Value, item.Key, true);
								SetFinished(true, item.Key);
								this.Log("FTUE setting from CIL, malformed setting to default " + item.Key + " step = " + item.Value + " completed = true");
							}

							break;
						}

						string progressKey 		= (string)node["ftue_progress_key"];
						int 	stepValue 		= node["current_ftue_step"].AsInt;
						bool 	completed 		= node["ftue_completed"].AsBool;

						this.Log("FTUE setting from CIL " + progressKey + " step = " + stepValue + " completed = " + completed);
						// Keys not in maxSteps are ignored by both setters, and steps are clamped
						// as usual.
						SetStepFor(stepValue, progressKey, true);
						SetFinished(completed, progressKey);
					}

				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		protected virtual int GetDefaultStep(string progressKey = FtueStorageDefaultMobile.MAIN_PROGRESS){
			return progressKey == "welcome_gift" ? 0 : defaultStep;
		}
		public virtual Dictionary<string, int> GetMaxSteps(){
			return maxSteps;
		}

		public override string ToString(){
			return string.Format("[FtueStorageDefaultMobile] MainStep:{0}", GetStepFor(FtueStorageDefaultMobile.MAIN_PROGRESS));
		}


		/// <summary>
		/// Store a value inside game storage or elsewhere. Default: PlayerPrefsPlus.SetInt(key, value)
		/// </summary>
		/// <param name="key">The key value</param>
		/// <param name="value">The value</param>
		protected virtual void StorageSave(string key, int value){
			// Subclasses override these four hooks to change where progress is kept; the memory
			// variant keeps it in a dictionary.
			MHPlayerPrefs.SetPref(key, value);
		}
		

		/// <summary>
		/// Load a value from game storage or elsewhere. Default: PlayerPrefsPlus.GetInt(key, defaultValue)
		/// </summary>
		/// <param name="key">The key value</param>
		/// <param name="defaultValue">The value if no key exists inside storage</param>
		/// <returns>Returns the value saved previously, or defaultValue</returns>
		protected virtual int StorageLoad(string key, int defaultValue){
			return MHPlayerPrefs.GetPref(key, defaultValue);
		}

		/// <summary>
		/// Check if value exists inside storage. Default: PlayerPrefsPlus.HasKey(key)
		/// </summary>
		/// <param name="key">The key value</param>
		/// <returns>Returns true if the key exists inside storage</returns>
		protected virtual bool StorageHas(string key){
			return MHPlayerPrefs.HasKey(key);
		}

		/// <summary>
		/// Removes a key from storage. Default: PlayerPrefsPlus.DeleteKey(key);
		/// </summary>
		/// <param name="key">The key value</param>
		/// <returns>Removes previous values, so it results in a new fresh one next time</returns>
		protected virtual void StorageDelete(string key){
			MHPlayerPrefs.DeletePref(key);
		}




		StatsManager statsManager;
		StatsManager GetStatsManager(){
			// Returns null until a ProviderRequestAsync event supplies the instance; the handler
			// stores it and then runs the legacy migration.
			if(statsManager == null){
				EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<StatsManager>>(this, 
				                     (ev) => { statsManager = ev.instance; CheckLegacySteps1To3(); }
				);
			}

			return 	statsManager;
		}

		public virtual bool IsFTUEGame(){
			// Counts up to five played games. Unlike the checks below it has no null guard, so the
			// stats manager must already be available.
			return GetStatsManager().GetNumPlayedGames() <= 5;
		}
		
		public virtual bool IsPracticeGame(){
			// True for exactly one played game; false while the stats manager is still unknown.
			return GetStatsManager() != null && GetStatsManager().GetNumPlayedGames() == 1;
		}

		public bool ShouldLoadFTUE()
		{
			// True only while main is unfinished and at most three games have been played; false
			// until the stats manager is available.
			return !HasFinished() && ShoudlShowFTUEButton();
		}

		public bool ShoudlShowFTUEButton()
		{
			return GetStatsManager() != null && GetStatsManager().GetNumPlayedGames() <= 3;
		}
	}
}
