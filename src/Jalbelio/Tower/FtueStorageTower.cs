/*
 * Tower-specific tutorial progress storage. It defines the progress keys and their step caps,
 * starts every key at step 0, and merges tutorial data received as JSON into the stored steps.
 * StatsManager is obtained lazily through a sticky provider event, and on delivery
 * CheckLegacySteps1To3 runs. IsFTUEGame depends on that manager's played-game count.
 */
using DG.Tweening;
using Jalbelio.Framework.FTUE;
using Jalbelio.Events;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Jalbelio.Tower
{
	public class FtueStorageTower : FtueStorageDefaultMobile
	{
		public FtueStorageTower():base()
		{
			// Maps each key to its maximum step. Keys not in this table, such as PROFILE_FTUE_STEP
			// and COLLECTION_FTUE_STEP, are untouched by the malformed-data fallback.
			maxSteps = new Dictionary<string, int>
			{
				{ MAIN_PROGRESS,1},
				{ ACHIEVEMENT_PROGRESS,5},
				{ FTUE_SHUFFLE_ID,3},
				{ WELCOME_GIFT,3},
				{ BASEMENT,7},
				{ DETECTIVE_MAGIC,2}
			};
		}

		public const string PROFILE_FTUE_STEP = "profile";
		public const string COLLECTION_FTUE_STEP = "collection";
		public const string ACHIEVEMENT_PROGRESS = "achievements";
		public const string FTUE_SHUFFLE_ID = "ftue_shuffle_id";
		public const string WELCOME_GIFT = "welcome_gift";
		public const string BASEMENT = "basement";
		public const string DETECTIVE_MAGIC = "detective_magic";

		private Dictionary<string, int> maxSteps;

		public override Dictionary<string, int> GetMaxSteps()
		{
			return maxSteps;
		}

		protected override int GetDefaultStep(string progressKey = "main")
		{
			// Every key starts at step 0, whatever its name.
			return 0;
		}

		#region FTUE

        private StatsManager statsManager;

		private StatsManager GetStatsManager()
		{
			if(statsManager == null) 
			{
				// The listener is registered only while no manager is known. Until the callback
				// runs, callers get null and IsFTUEGame returns false.
				EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<StatsManager>>(this, (ev)=>
				{
					statsManager = ev.instance;
					CheckLegacySteps1To3();
				});
			}


			return statsManager;
		}

		public override bool IsFTUEGame()
		{
			// Example: 5 played games still counts as a tutorial game; 6 does not.
			return GetStatsManager() != null && GetStatsManager().GetNumPlayedGames() <=5;
		}

        public override void OverrideFtueDataWithCILdata(bool isFreshInstallThisSession, SimpleJSON.JSONNode ftueData)
        {
            try
            {
                foreach (var node in ftueData.Childs)
                {
                    // One incomplete node sets every key in maxSteps to its maximum step and
                    // finished, then stops the loop. Nodes before it have already been applied.
                    if (node == null || node["ftue_progress_key"] == null || node["current_ftue_step"] == null || node["ftue_completed"] == null)
                    {
                        foreach (var pair in maxSteps)
                        {
                            SetStepFor(pair.Value, pair.Key, true);
                            SetFinished(true, pair.Key);
                            this.Log("FTUE setting from CIL, malformed setting to default " + pair.Key + " step = " + pair.Value + " completed = true");
                        }
                        break;
                    }

                    string ftueKey = (string)node["ftue_progress_key"];
                    int currentFtueStep = node["current_ftue_step"].AsInt;
                    bool ftueCompleted = node["ftue_completed"].AsBool;


                    // A fresh install takes the received values as they are, even when they are
                    // lower than what is stored.
                    if (isFreshInstallThisSession)
                    {
                        this.Log("FTUE setting from CIL " + ftueKey + " step = " + currentFtueStep + " completed = " + ftueCompleted);
                        SetStepFor(currentFtueStep, ftueKey, true);
                        SetFinished(ftueCompleted, ftueKey);
                    }
                    else
                    {
                        // Otherwise progress only moves forward. Stored 2 and received 4 gives 4;
                        // stored 4 and received 2 keeps 4; finished stays true once either side
                        // reports it.
                        int previousStep = GetStepFor(ftueKey);
                        int newStep = Mathf.Max(currentFtueStep, previousStep);

                        bool previousFinished = HasFinished(ftueKey);
                        bool newFinished = ftueCompleted || previousFinished;

                        // Writes happen only when the merge changes the step or the finished flag.
                        if (newStep != previousStep || newFinished != previousFinished)
                        {
                            this.Log("FTUE merging with CIL " + ftueKey + " step = " + currentFtueStep + " completed = " + ftueCompleted);
                            SetStepFor(newStep, ftueKey, true);
                            SetFinished(newFinished, ftueKey);
                        }
                    }
                } 

            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

		#endregion
	}
}
