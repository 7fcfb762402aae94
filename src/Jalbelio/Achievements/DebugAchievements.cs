/*
 * Debug-build menu for pushing achievement progress by hand. Start collects the achievement
 * manager, the tower stats manager and the item storage from provider events. Only the achievement
 * manager's arrival triggers AddDebug, which publishes one debug function per condition plus
 * unlock-all and unlock-item entries. Each progress update publishes an
 * AchievementConditionChanged event and then forces the same value into the tower stats, so
 * towerStatsManager must have arrived before any entry is used.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Tower;
using Jalbelio.CollectibleItems;
using Jalbelio.SplitTests;

namespace Jalbelio.Achievements {
	public class DebugAchievements : LanmeLia {
		AchievementManager achievementManager;
		StatsManagerTower towerStatsManager;
		TowerItemStorage itemStorage;

		private void Start () {
			// In release builds the component returns before registering anything, so none of the
			// debug entries exist.
			if (!Debug.isDebugBuild) return;
			base.Start();
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<AchievementManager>>(this, (ev) => {
				achievementManager = ev.instance;
				AddDebug();
			});

			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<StatsManagerTower>>(this, (ev) => {
				towerStatsManager = ev.instance;
			});

			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<CollectibleItemStorage<TowerCollectibleItem>>>(this, (ev) => {
				// The 'as' cast leaves itemStorage null if the provided storage is not a
				// TowerItemStorage.
				itemStorage = ev.instance as TowerItemStorage;
			});
		}

		protected void AddDebug () {
            eventBus.Publish<DebugChannel.AddDebugFunctionWithParam>(new DebugChannel.AddDebugFunctionWithParam() {
				name = "The Achievements/Reach Floor/Update Progress",
				functionWithParam = (string paramValue) => {
					// int.Parse throws on text that is not a number. The default of -1 and any
					// value of 0 or less change nothing, so an entry only acts after a positive
					// number is typed; every numeric entry below follows this pattern.
					int value = int.Parse (paramValue);
					if (value > 0) UpdateProgress (value, AchievementCondition.ReachFloor);
				},
				defaultParamvalue = "-1"
			});

			eventBus.Publish<DebugChannel.AddDebugFunctionWithParam>(new DebugChannel.AddDebugFunctionWithParam() {
				name = "The Achievements/Score Multiplier/Update Progress",
				functionWithParam = (string paramValue) => {
					int value = int.Parse (paramValue);
					if (value > 0) UpdateProgress (value, AchievementCondition.ScoreMultiplier);
				},
				defaultParamvalue = "-1"
			});

			eventBus.Publish<DebugChannel.AddDebugFunctionWithParam>(new DebugChannel.AddDebugFunctionWithParam() {
				name = "The Achievements/Highest score/Update Progress",
				functionWithParam = (string paramValue) => {
					int value = int.Parse (paramValue);
					if (value > 0) UpdateProgress (value, AchievementCondition.HighestScore);
				},
				defaultParamvalue = "-1"
			});

			eventBus.Publish<DebugChannel.AddDebugFunctionWithParam>(new DebugChannel.AddDebugFunctionWithParam() {
				name = "The Achievements/Lifetime score/Update Progress",
				functionWithParam = (string paramValue) => {
					int value = int.Parse (paramValue);
					if (value > 0) UpdateProgress (value, AchievementCondition.LifetimeScore);
				},
				defaultParamvalue = "-1"
			});

			eventBus.Publish<DebugChannel.AddDebugFunctionWithParam>(new DebugChannel.AddDebugFunctionWithParam() {
				name = "The Achievements/Total floors/Update Progress",
				functionWithParam = (string paramValue) => {
					int value = int.Parse (paramValue);
					if (value > 0) UpdateProgress (value, AchievementCondition.TotalFloors);
				},
				defaultParamvalue = "-1"
			});

			eventBus.Publish<DebugChannel.AddDebugFunctionWithParam>(new DebugChannel.AddDebugFunctionWithParam() {
				name = "The Achievements/Magic used/Update Progress",
				functionWithParam = (string paramValue) => {
					int value = int.Parse (paramValue);
					if (value > 0) UpdateProgress (value, AchievementCondition.MagicUsed);
				},
				defaultParamvalue = "-1"
			});

			eventBus.Publish<DebugChannel.AddDebugFunctionWithParam>(new DebugChannel.AddDebugFunctionWithParam() {
				name = "The Achievements/Unlocked items/Update Progress",
				functionWithParam = (string paramValue) => {
					int value = int.Parse (paramValue);
					if (value > 0) UpdateProgress (value, AchievementCondition.UnlockedItems);
				},
				defaultParamvalue = "-1"
			});

			eventBus.Publish<DebugChannel.AddDebugFunctionWithParam>(new DebugChannel.AddDebugFunctionWithParam() {
				name = "The Achievements/Rank reached/Update Progress",
				functionWithParam = (string paramValue) => {
					int value = int.Parse (paramValue);
					if (value > 0) UpdateProgress (value, AchievementCondition.RankReached);
				},
				defaultParamvalue = "-1"
			});

			eventBus.Publish<DebugChannel.AddDebugFunctionWithParam>(new DebugChannel.AddDebugFunctionWithParam() {
				name = "The Achievements/Undo used/Update Progress",
				functionWithParam = (string paramValue) => {
					int value = int.Parse (paramValue);
					if (value > 0) UpdateProgress (value, AchievementCondition.UndoUsed);
				},
				defaultParamvalue = "-1"
			});

			eventBus.Publish<DebugChannel.AddDebugFunctionWithParam>(new DebugChannel.AddDebugFunctionWithParam() {
				name = "The Achievements/Rounds played/Update Progress",
				functionWithParam = (string paramValue) => {
					int value = int.Parse (paramValue);
					if (value > 0) UpdateProgress(value, AchievementCondition.RoundsPlayed);
				},
				defaultParamvalue = "-1"
			});

			eventBus.Publish<DebugChannel.AddDebugFunctionWithParam>(new DebugChannel.AddDebugFunctionWithParam() {
				name = "The Achievements/Give up/Update Progress",
				functionWithParam = (string paramValue) => {
					int value = int.Parse (paramValue);
					if (value > 0) UpdateProgress(value, AchievementCondition.GaveUp);
				},
				defaultParamvalue = "-1"
			});

			eventBus.Publish<DebugChannel.AddDebugFunctionWithParam>(new DebugChannel.AddDebugFunctionWithParam() {
				name = "The Achievements/Days played/Update Progress",
				functionWithParam = (string paramValue) => {
					int value = int.Parse (paramValue);
					if (value > 0) UpdateProgress(value, AchievementCondition.DaysPlayed);
				},
				defaultParamvalue = "-1"
			});

			eventBus.Publish<DebugChannel.AddDebugFunctionWithParam>(new DebugChannel.AddDebugFunctionWithParam() {
				name = "The Achievements/FB Login/Update Progress",
				functionWithParam = (string paramValue) => {
					bool value = false;
					// Uses TryParse, so text that is not true or false is ignored instead of
					// throwing.
					if (bool.TryParse (paramValue, out value)) {
						UpdateProgress(value, AchievementCondition.LoggedInFacebook);
					}
				},
				defaultParamvalue = "true"
			});

			eventBus.Publish<DebugChannel.AddDebugFunction>(new DebugChannel.AddDebugFunction() {
				name = "The Achievements/# UNLOCK ALL",
				function = () => {
					Debug.Log("Pressed UNLOCK ALL");
					// Runs as a coroutine so the conditions are spread over frames.
					StartCoroutine (UnlockAll());
				}
			});

			eventBus.Publish<DebugChannel.AddDebugFunctionWithParam>(new DebugChannel.AddDebugFunctionWithParam() {
				name = "The Achievements/# Unlock single item/Unlock item",
				functionWithParam = (string value) => {
					// Unlocks the typed item id and marks it viewed, so it is not shown as new.
					itemStorage.UnlockItem(value);
					itemStorage.ItemViewed(value);
				},
				defaultParamvalue = "item_id"
			});
		}

		IEnumerator UnlockAll () {
			var achievementsConditions = AchievementCondition.All.ToList();
			foreach (var condition in achievementsConditions) {
				// Conditions with no last achievement are skipped.
				var best = achievementManager.GetLastAchievement(condition);
				if (best == null) continue;
				// Ascending and Descending conditions both get the last achievement's required
				// amount; conditions with ordering None are set to true.
				if (condition.ordering == AchievementConditionOrdering.Ascending) {
					UpdateProgress (best.requiredAmount, condition);
				} else if (condition.ordering == AchievementConditionOrdering.Descending) {
					UpdateProgress (best.requiredAmount, condition);
				} else if (condition.ordering ==  AchievementConditionOrdering.None) {
					UpdateProgress (true, condition);
				}
				// Waits for the end of the frame after each condition, so each one is processed in
				// a later frame.
				yield return new WaitForEndOfFrame ();
			}
		}

		void UpdateProgress (bool progress, AchievementCondition condition) {
			Debug.Log ("UpdateProgress: "+progress+" : "+condition.Name);
            EventBus.Instance.Publish<AchievementChannel.AchievementConditionChanged>(new AchievementChannel.AchievementConditionChanged (progress, condition, false));
			// The event is published before the stat is forced, so listeners see the change before
			// the stats are updated.
			towerStatsManager.ForceSetStatValue (progress, condition);
		}

		void UpdateProgress (long progress, AchievementCondition condition) {
			Debug.Log ("UpdateProgress: "+progress+" : "+condition.Name);
            EventBus.Instance.Publish<AchievementChannel.AchievementConditionChanged>(new AchievementChannel.AchievementConditionChanged (progress, progress, condition, false));
			towerStatsManager.ForceSetStatValue (progress, condition);
		}

        /// <summary>
        /// Registers for the split test manager, then publishes a data update built from the parsed
        /// JSON; the default "{}" parses to an empty object. The manager passed is whatever the
        /// listener has stored by the time Publish runs.
        /// </summary>
        void FakeUpdateSplitTestData(string customJSON = "{}")
        {
            SplitTestsManager splitTestManager = null;
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<SplitTestsManager>>(this, (e) =>
            {
                splitTestManager = e.instance;
            });

            EventBus.Instance.Publish(new SplitTestChannel.SplitTestDataUpdate(splitTestManager, new SplitTestServerData(SimpleJSON.JSON.Parse(customJSON))));
        }
	}
}
