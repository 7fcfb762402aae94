/*
 * Keeps the player's tower leaderboard in step with the server and reacts when a leaderboard
 * period closes. Listeners registered in AddListeners collect dependencies and trigger rank
 * fetches. After each fetch, AfterRankUpdated compares the server's last-version data with the
 * version stored as viewed, saves the per-type last results to player prefs, may move a rank-1 or
 * qualifying event player into the Hall of Fame variant, publishes a reset event and restarts the
 * reset countdown. When that countdown finishes it publishes an event that this class handles by
 * fetching ranks again, and Hall of Fame players ranked 1 to 3 also get their tower restarted.
 */
namespace Jalbelio.Leaderboard
{
	using DG.Tweening;
	using SimpleJSON;
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using Logger = global::Logger;
	using UnityEngine.Events;
	using static WebRequest;
	using Jalbelio.Base;
	using Jalbelio.CIL;
	using static Jalbelio.CIL.CilEventChannel;
	using Jalbelio.Currencies;
	using Jalbelio.DashboardEvents;
	using Jalbelio.Events;
	using Jalbelio.Leaderboard.Testing;
	using Jalbelio.Framework.PersistentConnection;
	using Jalbelio.Tower;
	using Jalbelio.Tower.Basement;
	using Jalbelio.Timers;
	using Jalbelio.Utils;
	using AlraVex;

	public class TowerLeaderboardManager : DailyCILLeaderboardManager
	{
		#region DEPENDENCIES
		/// <summary>
		/// Assigned only when the sticky provider event for BaseTournamentManager arrives; the
		/// instance is cast to TowerTournamentManager, so any other manager type throws
		/// InvalidCastException there.
		/// </summary>
		private TowerTournamentManager tournamentManager;
		/// <summary>
		/// Set by a provider event in AddListeners; supplies the current score and the
		/// HallOfFameTournament flag that selects which leaderboard types are fetched.
		/// </summary>
		protected PlayerStorageTowerBase storage;
		protected DashboardEventsManager dashboardEventsManager;
		protected DashboardEventsManagerMHModule dashboardEventModule;
		protected TowerLeaderboardRewardsMHModule towRewardsMHModule;
		protected TowerLeaderboardCILData towerLeaderboardCILData;

		public const string lastRewardVersionViewedKey = "tower_ldb_reward_version_viewed";
		/// <summary>
		/// Player prefs key holding lastLeaderboardData as JSON; read in the constructor, written
		/// by SetLastLeaderboardData and deleted by ClearLastLeaderboardData.
		/// </summary>
		public const string lastLeaderboardDataStorageKey = "tower_ldb_last_data";
		public const string cilLeaderboardActiveEventsKey = "current_leaderboard_data";
		public const string cilLeaderboardVersionKey = "leaderboard_version";
		public const string cilActiveEventKey = "active_event";
		public const string cilLeaderboardTypeKey = "leaderboard_type";

		/// <summary>
		/// Localization keys chosen in GetLastResultText; the MULTIPLIER variants are used only
		/// when the secondary reward type is "multiplier".
		/// </summary>
		private const string localizationKeyLastResult = "LEADERBOARD_LAST_RESULT";
		private const string localizationKeyLastResultMultiplier = "LEADERBOARD_LAST_RESULT_MULTIPLIER";
		private const string localizationKeyLastResultNoRank = "LEADERBOARD_LAST_RESULT_NO_RANK";
		private const string localizationKeyLastResultNoRankMultiplier = "LEADERBOARD_LAST_RESULT_NO_RANK_MULTIPLIER";
		private const string localizationKeyNewLdb = "LEADERBOARD_LAST_RESULT_HOF";
		private const string localizationKeyNewLdbMultiplier = "LEADERBOARD_LAST_RESULT_HOF_MULTIPLIER";
		#endregion
		#region PROPERTIES
		/// <summary>
		/// True while a move to the Hall of Fame leaderboard is pending; it stops
		/// AtNewLeaderboardModalShown and TryToMoveUserToHOF from starting a second move and is
		/// cleared by every completion path of MoveUserToNewLeaderboard.
		/// </summary>
		public bool alreadyMovingUserToNewLdb;
		/// <summary>
		/// Last finished-period result per leaderboard type, mirrored to player prefs on every
		/// SetLastLeaderboardData call.
		/// </summary>
		private LastLeaderboardDataDictionary lastLeaderboardData = new LastLeaderboardDataDictionary();
		private SmarterCountdown resetCountdown;
		/// <summary>
		/// Result passed with the most recent LeaderboardReset event; stays null until one is
		/// published, which is what HasReset reports.
		/// </summary>
		private LastLeaderboardData lastResetLeaderboardData;
		/// <summary>
		/// Seconds the app must stay paused before resuming triggers a rank refetch; 900 seconds is
		/// 15 minutes.
		/// </summary>
		private int timeInBackgroundForUpdate = 900;
		#endregion

		#region INIT / DESTROY

		public TowerLeaderboardManager()
		{
			// Fields are still null inside the constructor, so this always creates the CIL data
			// helper.
			if (towerLeaderboardCILData == null)
				towerLeaderboardCILData = new TowerLeaderboardCILData();

			// A corrupt or incompatible cached JSON string must not break construction; on failure
			// the cache is emptied and the manager starts with no last results.
			try
			{
				string pref = MHPlayerPrefs.GetPref(TowerLeaderboardManager.lastLeaderboardDataStorageKey, string.Empty);
				if (!string.IsNullOrEmpty(pref))
				{
					lastLeaderboardData = JsonUtility.FromJson <LastLeaderboardDataDictionary>(pref);
				}
			}
			catch (Exception e)
			{
				lastLeaderboardData.Clear();
				Logger.Warn("Could not parse lastLeaderboardData from cache! " + e.Message);
			}
		}

		protected override void AddListeners()
		{
			base.AddListeners();

			// Modules are looked up once here; the reward lookups log an error and return 0 if the
			// rewards module was not available at this point.
			dashboardEventModule = BelriLin.GetMHModule<DashboardEventsManagerMHModule>();
			towRewardsMHModule = BelriLin.GetMHModule<TowerLeaderboardRewardsMHModule>();

			EventBus.Instance.AddListener<LeaderboardChannel.LeaderboardUpdateWithCurrentScore>(this, ev =>
				UpdateLeaderboardWithCurrentScore());
			// Dependencies arrive through sticky provider events, so handlers that use storage,
			// tournamentManager or dashboardEventsManager rely on these having fired first.
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>>(this, (ev) =>
				storage = ev.instance);
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, (ev) =>
				tournamentManager = (TowerTournamentManager)ev.instance);
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<DashboardEventsManager>>(this, (ev) =>
				dashboardEventsManager = ev.instance);

			EventBus.Instance.AddListener<SplashScreenLoaderChannel.SplashScreenLoaderFinished>(this, e =>
				ResetUserDataIfInHallOfFame());

			EventBus.Instance.AddListener<LeaderboardChannel.NewLeaderboardModalShown>(this, AtNewLeaderboardModalShown);
			EventBus.Instance.AddListener<LeaderboardChannel.PayedOutLeaderboardRewards>(this, AtPayedOutLeaderboardRewards);

			EventBus.Instance.AddListener<CilEventChannel.IdentitySwitchFinished>(this, AtCILIdentitySwitchFinished);
			// Short pauses are ignored; the comparison is strict, so a 901 second pause triggers a
			// fetch and a 900 second one does not.
			EventBus.Instance.AddListener<ApplicationChannel.ApplicationResumed>(this, e =>
			{
				if (e.secondsPaused > timeInBackgroundForUpdate)
				{
					Log(string.Format(
					"App in background for more than " + timeInBackgroundForUpdate + " seconds. Send data to server!"));
					FetchRankDataFromServerWithoutScore(ldbTypesManager.GetCurrentLeaderboardType());
				}
			});

			// Raised by InitTimer's countdown and, with fromLeaderboardModal set, from the modal;
			// AtLeaderboardCountdownReachZero decides which source fetches for which type.
			EventBus.Instance.AddListener<LeaderboardChannel.LeaderboardCountdownReachZero>(this, AtLeaderboardCountdownReachZero);

			EventBus.Instance.AddListener<BasementChannel.StartBasementTransition>(this, AtStartBasementTransition);
		}

		/// <summary>
		/// Runs after the splash screen so a Hall of Fame player whose cached rank data carries a
		/// newer unviewed version with a reward gets the tower reset. Unlike AfterRankUpdated, the
		/// version must be strictly greater than the viewed one: viewed 4 and current 5 qualifies,
		/// current 4 does not. Nothing happens while no rank data is cached for the current type.
		/// </summary>
		private void ResetUserDataIfInHallOfFame()
		{
			if (ldbTypesManager != null)
			{
				LeaderboardRanksServerData leaderboardRankData = GetLatestRank(ldbTypesManager.GetCurrentLeaderboardType());
				if (leaderboardRankData != null)
				{
					int rewardVersionViewed = towerLeaderboardCILData.GetLdbLastRewardVersionViewed(ldbTypesManager.GetCurrentLeaderboardType());
					int currentRewardVersion = leaderboardRankData.GetLastVersionVersion();

					int lastRank = leaderboardRankData.GetLastVersionRank();
					int lastReward = leaderboardRankData.GetLastVersionReward();

					if (currentRewardVersion > rewardVersionViewed && lastReward > 0 && LeaderboardTypes.IsHOFType(ldbTypesManager.GetCurrentLeaderboardType()))
					{
						ResetTowerForHOFLeaderboardReset(lastRank);
					}
				}
			}
		}

		/// <summary>
		/// Sets the viewed reward version of the leaving type to 0 and flags storage as Hall of
		/// Fame before asking the server to move the player; the server request is skipped when
		/// GetHOFVariant returns the same type.
		/// </summary>
		public void MoveToHallOfFame()
		{
			var from = ldbTypesManager.GetCurrentLeaderboardType();
			towerLeaderboardCILData.SetLdbLastRewardVersionViewed(from, 0);
			storage.HallOfFameTournament = true;

			var to = LeaderboardTypes.GetHOFVariant(from);
			if (to != from)
			{
				MoveUserToNewLeaderboard(to);
			}
		}

		/// <summary>
		/// Only podium ranks 1, 2 and 3 restart the tournament and the tower; rank 4, 0 or the -1
		/// used for missing data leave them untouched. The tournament manager reset runs before the
		/// tower model restart.
		/// </summary>
		protected void ResetTowerForHOFLeaderboardReset(int lastRank)
		{
			if (lastRank >= 1 && lastRank <= 3)
			{
				tournamentManager.ResetForHOF();
				tournamentManager.modelAsTower.RestartForHOF();
			}
		}

		#endregion

		#region ABSTRACT AND VIRTUAL IMPLEMENTATION

		/// <summary>
		/// Passed to GetLeaderboardApiUrl for every request this class builds.
		/// </summary>
		protected override int GetLeaderboardApiVersion()
		{
			return 4;
		}

		/// <summary>
		/// Every server response for this leaderboard is parsed into the landmarks variant of the
		/// rank data.
		/// </summary>
		protected override LeaderboardRanksServerData ParseServerData(LeaderboardTypes.Types type, JSONNode serverResponse)
		{
			return (LeaderboardRanksServerData) new TowerLeaderboardLandmarksRanksServerData(type, serverResponse);
		}

		/// <summary>
		/// Resends user data after a CIL identity switch, forwarding whether the switch was silent.
		/// </summary>
		protected void AtCILIdentitySwitchFinished(CilEventChannel.IdentitySwitchFinished e)
		{
			SendUserDataToServer(e.silentIdentitySwitch == true);
		}

		/// <summary>
		/// Showing the new leaderboard modal moves a player who is not yet in a Hall of Fame type;
		/// the move pref is written before the request starts.
		/// </summary>
		private void AtNewLeaderboardModalShown(LeaderboardChannel.NewLeaderboardModalShown e)
		{
			if (!LeaderboardTypes.IsHOFType(ldbTypesManager.GetCurrentLeaderboardType()) && !alreadyMovingUserToNewLdb)
			{
				alreadyMovingUserToNewLdb = true;
				MHPlayerPrefs.SetPref(moveToNewLeaderboardPPKey, true);
				MoveToHallOfFame();
			}
		}

		/// <summary>
		/// Payouts from any other source, or while in a non-Hall-of-Fame type, do not reset the
		/// tower.
		/// </summary>
		private void AtPayedOutLeaderboardRewards(LeaderboardChannel.PayedOutLeaderboardRewards e)
		{
			if (e.updateSource == CurrencyUpdateSource.LeaderboardReward &&
				LeaderboardTypes.IsHOFType(ldbTypesManager.GetCurrentLeaderboardType()))
			{
				ResetTowerForHOFLeaderboardReset(e.lastRank);
			}
		}

		/// <summary>
		/// Without an established connection nothing is sent; otherwise the absolute score from
		/// storage is set before the fetch, so the server ranks the current score.
		/// </summary>
		protected override void UpdateLeaderboardWithCurrentScore(LeaderboardTypes.Types type)
		{
			if (!connectionEstablied)
				return;

			SetPointsAbsolute(type, storage.ScoreCurrentMemory);
			FetchRankDataFromServer(type);
		}

		/// <summary>
		/// Returns 0 and logs an error when the rewards module was not found in AddListeners.
		/// </summary>
		public override int GetRewardAmountForRank(int rank)
		{
			if (towRewardsMHModule != null)
			{
				return towRewardsMHModule.GetRewardAmountForRank(rank, ldbTypesManager.GetCurrentLeaderboardType());
			}
			Debug.LogError("TowerLeaderboardRewardsMHModule is NULL");
			return 0;
		}

		public override CurrencyName GetRewardCurrencyNameForRank(int rank)
		{
			return CurrencyName.Magic;// because is always magic
		}

		/// <summary>
		/// The secondary reward depends on the event bundle last stored in CIL for the given type;
		/// with no bundle, or no module, it is 0.
		/// </summary>
		protected override int GetSecondaryRewardAmountForRank(int rank, LeaderboardTypes.Types ldbType)
		{
			if (towRewardsMHModule != null)
			{
				string eventBundleForCurrentLeaderboard = towerLeaderboardCILData.GetLastActiveEventBundleFromCIL(ldbType);

				if (!string.IsNullOrEmpty(eventBundleForCurrentLeaderboard))
				{
					return towRewardsMHModule.GetSecondaryRewardAmountForRank(rank, eventBundleForCurrentLeaderboard);
				}
				return 0;
			}
			Debug.LogError("TowerLeaderboardRewardsMHModule is NULL");
			return 0;
		}

		/// <summary>
		/// Asks the server over a WebSocket request to move the player to ldbType and, on success,
		/// fetches fresh ranks. With overrideServerData set, no request is made: after a 0.2 second
		/// DOTween delay the mock server data is flagged as being in the Hall of Fame. Each path
		/// clears alreadyMovingUserToNewLdb when it completes, whether the move worked or not.
		/// </summary>
		public void MoveUserToNewLeaderboard(LeaderboardTypes.Types ldbType)
		{
			var paramList = new Dictionary<string, string>();
			paramList.Add("game", ConfigManager.ConfigMain.Leaderboard_game);
			paramList.Add("ldb", ldbType.ToString().ToLower());
			paramList.Add("ldb_id", ldbIdentifier + "");
			if (!overrideServerData)
			{
				// Announces the outgoing request on the persistent connection channel before it is
				// executed.
				EventBus.Instance.Publish<PersistentConnectionChannel.SendWWWRequestEvent>(
					new PersistentConnectionChannel.SendWWWRequestEvent("MoveUserToNewLeaderboard"));

				WebRequest.Options optionsMoveUserToNewLeaderboard = new WebRequest.Options(requestsTimeOut);
				optionsMoveUserToNewLeaderboard.requestType = RequestType.WebSocket;

				var request = new WebRequest();
				request.Execute(GetLeaderboardApiUrl(GetLeaderboardApiVersion(), "MoveToLdb"), paramList,
				new WebRequestCallback(success =>
				{
					alreadyMovingUserToNewLdb = false;
					FetchRankDataFromServerWithoutScore(ldbType);
				},
				fail =>
				{
					alreadyMovingUserToNewLdb = false;
					Log("MoveUserToNewLeaderboard Move failed" + fail.response + fail.statusCode);
				}), optionsMoveUserToNewLeaderboard);
			}
			else
			{
				Sequence s = DOTween.Sequence();
				s.AppendInterval(0.2f);
				s.AppendCallback(() => {
					LeaderboardMockupServerData.IsInHof = true;
					alreadyMovingUserToNewLdb = false;
				});
				s.Play();
			}
		}

		/// <summary>
		/// Called after each rank fetch. A reward version that differs from the viewed one,
		/// together with a positive reward, marks a finished period. For example, with viewed 7,
		/// server 8 and reward 150, Hall of Fame players ranked 1 to 3 get the tower reset, version
		/// 8 is stored as viewed, a move to Hall of Fame is tried and the reset event is published.
		/// A second fetch still carrying version 8 finds nothing new.
		/// </summary>
		protected override void AfterRankUpdated(LeaderboardTypes.Types type, LeaderboardRanksServerData leaderboardRankData)
		{
			if (leaderboardRankData != null)
			{
				//Tower specific
				int rewardVersionViewed = towerLeaderboardCILData.GetLdbLastRewardVersionViewed(type);
				int currentRewardVersion = leaderboardRankData.GetLastVersionVersion();
				bool hasNewRewardVersion = currentRewardVersion != rewardVersionViewed;

				///// LAST LDB DATA
				LastLeaderboardData dataForType = SetLastLeaderboardData(type, 
																		 leaderboardRankData.GetLastVersionRank(),
																		 leaderboardRankData.GetLastVersionReward(), 
																		 leaderboardRankData.GetLastVersionPoints(), 
																		 leaderboardRankData.GetLastVersionVersion());

				Log(string.Format("Checking last result : " +
					$"lastRewardVersionViewed={rewardVersionViewed} , currentRewardVersion={currentRewardVersion} " +
					$", lastScore={dataForType.lastLeaderboardScore} , lastRank={dataForType.lastLeaderboardRank} " +
					$", lastReward={dataForType.lastLeaderboardReward}"));

				if (hasNewRewardVersion && dataForType.lastLeaderboardReward > 0)
				{
					if (LeaderboardTypes.IsHOFType(ldbTypesManager.GetCurrentLeaderboardType()))
					{
						ResetTowerForHOFLeaderboardReset(dataForType.lastLeaderboardRank);
					}

					// Stored before TryToMoveUserToHOF runs; its MoveToHallOfFame then sets the
					// current type's viewed version to 0.
					towerLeaderboardCILData.SetLdbLastRewardVersionViewed(type, currentRewardVersion);

					TryToMoveUserToHOF(dataForType);
					PublishLeaderboardResetEvent(type, dataForType);
				}
				// During a leaderboard type switch the new current type is also marked as having
				// viewed this version, so the version check above does not report the same result
				// for it.
				if (switchingLeaderboardType)
				{
					towerLeaderboardCILData.SetLdbLastRewardVersionViewed(ldbTypesManager.GetCurrentLeaderboardType(), currentRewardVersion);
				}
				towerLeaderboardCILData.SaveCurrentDataInCIL(leaderboardRankData.leaderboardType, currentRewardVersion, switchingLeaderboardType);
				// Restarts the reset countdown from this response's seconds until reset on every
				// update.
				InitTimer(leaderboardRankData);
			}
		}

		/// <summary>
		/// Remembers the result for HasReset and publishes LeaderboardReset. The secondary reward
		/// is attached only for the "multiboost" bundle with a known reward name and a positive
		/// amount. Those fields are set on the same instance cached in lastLeaderboardData, after
		/// SetLastLeaderboardData has already written the prefs.
		/// </summary>
		protected void PublishLeaderboardResetEvent(LeaderboardTypes.Types ldbType, LastLeaderboardData dataForType)
		{			
			string eventBundleForCurrentLeaderboard = towerLeaderboardCILData.GetLastActiveEventBundleFromCIL(ldbType);
			string rewardForEventBundle = DashboardEventsBundles.GetRewardNameForEventBundle(eventBundleForCurrentLeaderboard);
			int secondaryRewardAmount = GetSecondaryRewardAmountForRank(dataForType.lastLeaderboardRank, ldbType);

			bool specialRewardShouldBeShown = dashboardEventModule != null &&
										!string.IsNullOrEmpty(eventBundleForCurrentLeaderboard) &&
										!string.IsNullOrEmpty(rewardForEventBundle) &&
										eventBundleForCurrentLeaderboard == "multiboost"  &&
										secondaryRewardAmount > 0;


			lastResetLeaderboardData = dataForType;

			if (specialRewardShouldBeShown)
			{
				dataForType.lastLeaderboardSecondaryReward = secondaryRewardAmount;
				dataForType.lastLeaderboardSecondaryRewardType = rewardForEventBundle;

				EventBus.Instance.Publish(new LeaderboardChannel.LeaderboardReset(alreadyMovingUserToNewLdb, 
																				dataForType.lastLeaderboardScore, 
																				dataForType.lastLeaderboardRank, 
																				dataForType.lastLeaderboardReward, 
																				secondaryRewardAmount, 
																				rewardForEventBundle,
																				dataForType));
			}
			else
			{
				EventBus.Instance.Publish(new LeaderboardChannel.LeaderboardReset(alreadyMovingUserToNewLdb, 
																				dataForType.lastLeaderboardScore, 
																				dataForType.lastLeaderboardRank, 
																				dataForType.lastLeaderboardReward,
																				dataForType));
			}
		}

		/// <summary>
		/// Does nothing once the player is in a Hall of Fame type. A move starts for rank 1, or
		/// during the "make_your_fame" bundle for any rank from 1 up to make_your_fame_top_players:
		/// with that value at 10, rank 7 moves while ranks 11 and 0 do not. Both cases are skipped
		/// while another move is pending.
		/// </summary>
		protected void TryToMoveUserToHOF(LastLeaderboardData leaderboardData)
		{
			if (LeaderboardTypes.IsHOFType(ldbTypesManager.GetCurrentLeaderboardType())) return;

			bool normalLdbRank1 = false == alreadyMovingUserToNewLdb &&
						leaderboardData.lastLeaderboardRank == 1;

			string eventBundleForCurrentLeaderboard = towerLeaderboardCILData.GetLastActiveEventBundleFromCIL(ldbTypesManager.GetCurrentLeaderboardType());

			bool hofMakeYourFameTopPlayer = false == alreadyMovingUserToNewLdb &&
											false == string.IsNullOrEmpty(eventBundleForCurrentLeaderboard) &&
											eventBundleForCurrentLeaderboard == "make_your_fame" &&
											null != dashboardEventModule &&
											leaderboardData.lastLeaderboardRank > 0 &&
											false == (leaderboardData.lastLeaderboardRank > dashboardEventModule.make_your_fame_top_players.AsInt);
			if (normalLdbRank1 || hofMakeYourFameTopPlayer)
			{
				Log("UpgradeLeaderboardForPlayer - Hall of Fame");
				alreadyMovingUserToNewLdb = true;
				// The move flag and the reward being carried over are stored in prefs before the
				// request is sent.
				MHPlayerPrefs.SetPref(moveToNewLeaderboardPPKey, true);
				MHPlayerPrefs.SetPref(moveToNewLeaderboardRewardPPKey, leaderboardData.lastLeaderboardReward);
				MoveToHallOfFame();
			}
		}

		/// <summary>
		/// This check and the getters below read only the in-memory cache; the getters return -1,
		/// or an empty string for the reward type, when no result is cached for the type.
		/// </summary>
		public bool HasLastLeaderboardData(LeaderboardTypes.Types type)
		{
			return lastLeaderboardData.ContainsKey(type);
		}

		public int GetLastLeaderboardRank(LeaderboardTypes.Types type)
		{
			if (lastLeaderboardData.ContainsKey(type))
			{
				return lastLeaderboardData[type].lastLeaderboardRank;
			}
			return -1;
		}

		public int GetLastLeaderboardReward(LeaderboardTypes.Types type)
		{
			if (lastLeaderboardData.ContainsKey(type))
			{
				return lastLeaderboardData[type].lastLeaderboardReward;
			}
			return -1;
		}

		public int GetLastLeaderboardSecondaryReward(LeaderboardTypes.Types type)
		{
			if (lastLeaderboardData.ContainsKey(type))
			{
				return lastLeaderboardData[type].lastLeaderboardSecondaryReward;
			}
			return -1;
		}

		public string GetLastLeaderboardSecondaryRewardType(LeaderboardTypes.Types type)
		{
			if (lastLeaderboardData.ContainsKey(type))
			{
				return lastLeaderboardData[type].lastLeaderboardSecondaryRewardType;
			}
			return string.Empty;
		}

		public long GetLastLeaderboardScore(LeaderboardTypes.Types type)
		{
			if (lastLeaderboardData.ContainsKey(type))
			{
				return lastLeaderboardData[type].lastLeaderboardScore;
			}
			return -1;
		}
		/// <summary>
		/// Reuses the cached entry for the type or creates one, then overwrites score, rank, reward
		/// and version and saves the whole dictionary as JSON so the values survive a restart. The
		/// secondary reward fields keep their previous values.
		/// </summary>
		public LastLeaderboardData SetLastLeaderboardData(LeaderboardTypes.Types type, int lastRank, int lastReward, long lastScore, int lastVersion)
		{
			LastLeaderboardData leaderboardDataForType = null;
			if (lastLeaderboardData.ContainsKey(type))
			{
				leaderboardDataForType = lastLeaderboardData[type];
			}
			else
			{
				leaderboardDataForType = new LastLeaderboardData();
				lastLeaderboardData.Add(type, leaderboardDataForType);
			}

			leaderboardDataForType.lastLeaderboardScore = lastScore;
			leaderboardDataForType.lastLeaderboardRank = lastRank;
			leaderboardDataForType.lastLeaderboardReward = lastReward;
			leaderboardDataForType.lastVersion = lastVersion;

			string storageData = JsonUtility.ToJson(lastLeaderboardData);

			MHPlayerPrefs.SetPref(lastLeaderboardDataStorageKey, storageData);

			return leaderboardDataForType;
		}

		/// <summary>
		/// Empties the cache and its stored copy and resets both move-to-new-leaderboard prefs.
		/// </summary>
		public void ClearLastLeaderboardData()
		{
			lastLeaderboardData.Clear();

			MHPlayerPrefs.DeletePref(lastLeaderboardDataStorageKey);
			MHPlayerPrefs.SetPref(moveToNewLeaderboardPPKey, false);
			MHPlayerPrefs.SetPref(moveToNewLeaderboardRewardPPKey, 0);
		}


		/// <summary>
		/// Other rank data types fall back to the base logging; tower data logs each modal row, the
		/// first place and the last-version result, and only when enabledLogging is set.
		/// </summary>
		protected override void LogLeaderboardRanks(LeaderboardRanksServerData newData)
		{
			if (!(newData is TowerLeaderboardRanksServerData))
			{
				base.LogLeaderboardRanks(newData);
				return;
			}

			if (enabledLogging)
			{
				TowerLeaderboardRanksServerData data = (TowerLeaderboardRanksServerData)newData;

				foreach (var rankRow in data.modalRanks4)
				{
					Debug.LogFormat("LDB Rank {0}=>{1} Points {2}=>{3} Name {4}",
						rankRow.visibleRankBeforeAnim,
						rankRow.visibleRankAfterAnim,
						rankRow.visiblePointsBeforeAnim,
						rankRow.visiblePointsAfterAnim,
						rankRow.name);
				}

				if (data.leaderboardFirstPlace != null)
				{
					Debug.LogFormat("LDB First place Rank {0}=>{1} Points {2}=>{3} Name {4}",
							data.leaderboardFirstPlace.visibleRankBeforeAnim,
							data.leaderboardFirstPlace.visibleRankAfterAnim,
							data.leaderboardFirstPlace.visiblePointsBeforeAnim,
							data.leaderboardFirstPlace.visiblePointsAfterAnim,
							data.leaderboardFirstPlace.name);
				}

				if (newData.HasLastVersionData())
				{
					Debug.LogFormat("LDB Last week #{0} points {1} magic reward: {2} ldb version {3}", newData.GetLastVersionRank(),
								newData.GetLastVersionPoints(),
								newData.GetLastVersionReward(),
								newData.GetLastVersionVersion());
				}
			}
		}

		/// <summary>
		/// Pre-reshuffle results and rounds where the player should first migrate to an event
		/// leaderboard submit no score. The cast requires ldbTypesManager to be a
		/// TowerLeaderboardTypeManager, and the score goes to the type of the current game rather
		/// than to the current leaderboard type.
		/// </summary>
		protected override void AtRoundEnd(NavigationChannelTournament.TournamentRoundEnd ev)
		{
			roundEnded = true;
			lastGameresult = ev.gameResult;
			if (lastGameresult != null && lastGameresult.GetResult() != ResultType.PreReshuffle &&
				!ShouldMigrateUserToEventLdb())
			{
				TowerLeaderboardTypeManager tourLdbManager = (TowerLeaderboardTypeManager)ldbTypesManager;
				UpdateLeaderboardWithCurrentScore(tourLdbManager.GetLeaderboardTypeForCurrentGame());
			}
		}

		/// <summary>
		/// True only while an active dashboard event with its own leaderboard runs and the player
		/// is still in a non-event type; any missing manager or event gives false.
		/// </summary>
		protected bool ShouldMigrateUserToEventLdb()
		{
			if (dashboardEventsManager != null &&
				dashboardEventsManager.GetActiveEvent() != null &&
				dashboardEventsManager.GetActiveEvent().separateLeaderboard &&
				dashboardEventsManager.GetActiveEventStatus() == DashboardEvent.Status.Active &&
				ldbTypesManager != null &&
				!LeaderboardTypes.IsEventType(ldbTypesManager.GetCurrentLeaderboardType()))//player is in the non event leaderboard
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Non-Hall-of-Fame types refetch only when the countdown ended in the leaderboard modal,
		/// and Hall of Fame types only when it ended elsewhere, such as InitTimer's countdown,
		/// which publishes with false.
		/// </summary>
		protected void AtLeaderboardCountdownReachZero(LeaderboardChannel.LeaderboardCountdownReachZero ev) 
		{
			LeaderboardTypes.Types currentLeaderboardType = ldbTypesManager.GetCurrentLeaderboardType();

			if (false == LeaderboardTypes.IsHOFType(currentLeaderboardType) && true == ev.fromLeaderboardModal)
			{
				FetchRankDataFromServerWithoutScore(currentLeaderboardType);
			}

			if (LeaderboardTypes.IsHOFType(currentLeaderboardType) && false == ev.fromLeaderboardModal)
			{
				FetchRankDataFromServerWithoutScore(currentLeaderboardType);
			}
		}

		/// <summary>
		/// A basement transition triggers a rank fetch with the score for the current leaderboard
		/// type.
		/// </summary>
		private void AtStartBasementTransition(BasementChannel.StartBasementTransition e)
		{
			FetchRankDataFromServer(ldbTypesManager.GetCurrentLeaderboardType());
		}

		/// <summary>
		/// Without a connection it sends user data instead and returns. Otherwise it fetches, one
		/// at a time and without submitting a score, every type returned for the player's Hall of
		/// Fame state.
		/// </summary>
		public override void FetchRankDataFromServerWithoutScore(LeaderboardTypes.Types type)
		{
			if (!connectionEstablied)
			{
				Debug.LogWarning("Ignored FetchRankDataFromServerWithoutScore (connectionEstablied is false)");
				SendUserDataToServer(false);
				return;
			}

			GetRankDataFromServerForLdbTypes(LeaderboardTypes.GetTypes(storage.HallOfFameTournament));
		}

		/// <summary>
		/// Consumes ldbTypes from the front and recurses, so the list passed in is emptied. A type
		/// already in rankRequestInProgressTypes is skipped at once; otherwise the next type is
		/// requested only from the callback of the current request, which keeps the requests
		/// sequential. For [A, B] with A in progress, only B is requested.
		/// </summary>
		private void GetRankDataFromServerForLdbTypes(List<LeaderboardTypes.Types> ldbTypes)
		{
			if (ldbTypes is null || ldbTypes.Count == 0)
			{
				return;
			}

			LeaderboardTypes.Types ldbType = ldbTypes[0];

			if (rankRequestInProgressTypes.Contains(ldbType))
			{
				Debug.LogWarning("Ignored FetchRankDataFromServerWithoutScore - rankRequestInProgressTypes contains: " + ldbType);
				ldbTypes.RemoveAt(0);
				GetRankDataFromServerForLdbTypes(ldbTypes);
				return;
			}

			GetRankDataFromServer(0, ldbType, success => {
				ldbTypes.RemoveAt(0);
				GetRankDataFromServerForLdbTypes(ldbTypes);
			});
		}

		/// <summary>
		/// The previous countdown is stopped and its listeners are removed, so a replaced countdown
		/// no longer publishes the reset event.
		/// </summary>
		private void InitTimer(LeaderboardRanksServerData data)
		{
			if (resetCountdown != null)
			{
				resetCountdown.StopCount();
				resetCountdown.StepChanged.RemoveAllListeners();
				resetCountdown.StatusChanged.RemoveAllListeners();
				resetCountdown = null;
			}
			resetCountdown = new SmarterCountdown("LeaderboardResetTimerManager");
			resetCountdown.countToSeconds = data.GetSecondsUntilReset();

			// On finish the countdown publishes LeaderboardCountdownReachZero with
			// fromLeaderboardModal false and releases itself.
			resetCountdown.StatusChanged.AddListener(newStatus =>
			{
				if (newStatus == SmarterCountdown.Status.Finished)
				{
					EventBus.Instance.Publish(new LeaderboardChannel.LeaderboardCountdownReachZero(false));
					resetCountdown.StepChanged.RemoveAllListeners();
					resetCountdown.StatusChanged.RemoveAllListeners();
					resetCountdown = null;
				}
			});

			resetCountdown.StartCount();
		}
		#endregion

		#region TESTING
		/// <summary>
		/// For each i from 1 to numberOfUsers, deletes, recreates and ranks a fake user through
		/// three chained requests, each started only from the success callback of the previous one.
		/// Points are i times 1000, so user 3 gets 3000. A failure is only logged and ends that
		/// user's chain.
		/// </summary>
		public void MakeFakeUsersForTowerLdb(int numberOfUsers)
		{
			Dictionary<string, string> paramList = new Dictionary<string, string>();
			paramList.Add("game", ConfigManager.ConfigMain.Leaderboard_game);
			paramList.Add("type", ldbTypesManager.GetCurrentLeaderboardType().ToString().ToLower());

			for (var i = 1; i <= numberOfUsers; i++)
			{
				var fakeWins = i;
				// The ids, sessions and names include the OS user name, so they differ per machine
				// account.
				string fakeLdbId = "cil_id_fake_" + i + "_" + System.Environment.UserName;
				string fakeSessionID = "session_fake_" + i + "_" + fakeWins + "_" + System.Environment.UserName;
				string fakeName = "user_fake_" + i + "__" + fakeWins + System.Environment.UserName;

				var request = new WebRequest();
				//DeleteUserUpdate
				request.Execute(GetLeaderboardApiUrl(GetLeaderboardApiVersion(), "DeleteUser"), paramList, new WebRequestCallback(success =>
				{
					// paramList is shared by all loop iterations, so the name, fbid and points
					// written here replace the values written by other users' callbacks.
					paramList["name"] = fakeName;
					paramList["fbid"] = "fb_id_fake_111111111_" + i;
					//UserDataUpdate
					request = new WebRequest();
					request.Execute(GetLeaderboardApiUrl(GetLeaderboardApiVersion(), "UserData"), paramList, new WebRequestCallback(success2 =>
					{
						paramList["points"] = (fakeWins * 1000).ToString();
						request = new WebRequest();

						//RanksUpdate
						request.Execute(GetLeaderboardApiUrl(GetLeaderboardApiVersion(), "Ranks"), paramList, new WebRequestCallback(
															   success3 =>
															   {
																   Logger.Warn("LeaderboardMakeFakeUsers RanksUpdate with success");
															   },
															   fail =>
															   {
																   Logger.Warn("LeaderboardMakeFakeUsers RanksUpdate failed" + fail.response + fail.statusCode);
															   }), 
															   new Dictionary<string, string>
																{
																	{"client_session", fakeSessionID},
																	{"ldb_id", fakeLdbId}
																}, new WebRequest.Options());

					},
								fail =>
								{
									Logger.Warn("LeaderboardMakeFakeUsers UserDataUpdate failed" + fail.response + fail.statusCode);
								}), new Dictionary<string, string>
									{
											{"client_session", fakeSessionID},
											{"ldb_id", fakeLdbId}
									}, new WebRequest.Options());
				},
								fail =>
								{
									Logger.Warn("LeaderboardMakeFakeUsers DeleteUserUpdate failed" + fail.response + fail.statusCode);
								}),
						new Dictionary<string, string>
						{
							{"client_session", fakeSessionID},
							{"ldb_id", fakeLdbId}
						}, new WebRequest.Options());
			}
		}

		/// <summary>
		/// Runs the same three-step chain as MakeFakeUsersForTowerLdb for a single fake user with a
		/// fixed 100000 points.
		/// </summary>
		public void CreateFakeUnbeatablePlayer()
		{
			Dictionary<string, string> paramList = new Dictionary<string, string>();
			paramList.Add("game", ConfigManager.ConfigMain.Leaderboard_game);
			paramList.Add("type", ldbTypesManager.GetCurrentLeaderboardType().ToString().ToLower());

			string fakeLdbId = "cil_id_fake_pro_" + System.Environment.UserName;
			string fakeSessionID = "session_fake_pro_" + System.Environment.UserName;
			string fakeName = "user_fake_pro_" + System.Environment.UserName;

			var request = new WebRequest();
			//DeleteUserUpdate
			request.Execute(GetLeaderboardApiUrl(GetLeaderboardApiVersion(), "DeleteUser"), paramList, new WebRequestCallback(success =>
			{
				paramList["name"] = fakeName;
				paramList["fbid"] = "fb_id_fake_222222222";
				//UserDataUpdate
				request = new WebRequest();
				request.Execute(GetLeaderboardApiUrl(GetLeaderboardApiVersion(), "UserData"), paramList, new WebRequestCallback(success2 =>
				{
					paramList["points"] = (100000).ToString();
					request = new WebRequest();

					//RanksUpdate
					request.Execute(GetLeaderboardApiUrl(GetLeaderboardApiVersion(), "Ranks"), paramList, new WebRequestCallback(
														   success3 =>
														   {
															   Logger.Warn("LeaderboardMakeFakeUsers RanksUpdate with success");
														   },
														   fail =>
														   {
															   Logger.Warn("LeaderboardMakeFakeUsers RanksUpdate failed" + fail.response + fail.statusCode);
														   }), new Dictionary<string, string>
															{
																{"client_session", fakeSessionID},
																{"ldb_id", fakeLdbId}
															}, new WebRequest.Options());

				},
							fail =>
							{
								Logger.Warn("LeaderboardMakeFakeUsers UserDataUpdate failed" + fail.response + fail.statusCode);
							}), new Dictionary<string, string>
								{
										{"client_session", fakeSessionID},
										{"ldb_id", fakeLdbId}
								}, new WebRequest.Options());
			},
							fail =>
							{
								Logger.Warn("LeaderboardMakeFakeUsers DeleteUserUpdate failed" + fail.response + fail.statusCode);
							}),

					new Dictionary<string, string>
					{
						{"client_session", fakeSessionID},
						{"ldb_id", fakeLdbId}
					}, new WebRequest.Options());
		}

		/// <summary>
		/// Builds the localized last-result line. With no points or a rank below 1, only the magic
		/// reward is shown. Rank 1 outside the Hall of Fame uses the Hall of Fame keys, and every
		/// other rank uses the last-result keys. A positive secondary reward of any type other than
		/// "multiplier" leaves no key, so the result is an empty string.
		/// </summary>
		public string GetLastResultText(long points, int rank, int magic, int secondaryReward, string secondaryRewardType)
		{
			string lastResultText = string.Empty;

			if (points <= 0 || rank < 1)
			{
				if (secondaryReward > 0)
				{
					if (secondaryRewardType == "multiplier")
					{
						lastResultText = Language.Get(localizationKeyLastResultNoRankMultiplier,
							new Dictionary<string, string>
							{
									{ "number", magic.ToString() },
									{ "currency",  Currency.GetCurrencyLabel(CurrencyName.Magic, false) },
									{ "multiplier", secondaryReward.ToString() },
							});
					}
				}
				else
				{
					lastResultText = Language.Get(localizationKeyLastResultNoRank,
						new Dictionary<string, string>
						{
								{ "number", magic.ToString() },
								{ "currency",  Currency.GetCurrencyLabel(CurrencyName.Magic, false) }
						});
				}
			}
			else
			{
				string keySuffix = string.Empty;

				// For example, points 5000, rank 1 and secondary reward 0 in a normal leaderboard
				// pick localizationKeyNewLdb, filled with the points formatted for
				// FormattingUtils.EN_US, rank 1 and the magic amount.
				bool newLdb = rank == 1 && !LeaderboardTypes.IsHOFType(ldbTypesManager.GetCurrentLeaderboardType());

				if (newLdb)
				{
					if (secondaryReward > 0)
					{
						if (secondaryRewardType == "multiplier")
						{
							keySuffix = localizationKeyNewLdbMultiplier;
						}
					}
					else
					{
						keySuffix = localizationKeyNewLdb;
					}
				}
				else
				{
					if (secondaryReward > 0)
					{
						if (secondaryRewardType == "multiplier")
						{
							keySuffix = localizationKeyLastResultMultiplier;
						}
					}
					else
					{
						keySuffix = localizationKeyLastResult;
					}
				}

				if (!string.IsNullOrEmpty(keySuffix))
				{
					if (secondaryReward > 0 && secondaryRewardType == "multiplier")
					{
						lastResultText = Language.Get(keySuffix,
							new Dictionary<string, string>
							{
								{ "points", FormattingUtils.GetFormattedNumberLocalized(points, FormattingUtils.EN_US) },
								{ "rank", rank.ToString() },
								{ "number", magic.ToString() },
								{ "currency",  Currency.GetCurrencyLabel(CurrencyName.Magic, false) },
								{ "multiplier", secondaryReward.ToString() },
							});
					}
					else
					{
						lastResultText = Language.Get(keySuffix,
							new Dictionary<string, string>
							{
								{ "points", FormattingUtils.GetFormattedNumberLocalized(points, FormattingUtils.EN_US) },
								{ "rank", rank.ToString() },
								{ "number", magic.ToString() },
								{ "currency",  Currency.GetCurrencyLabel(CurrencyName.Magic, false) }
							});
					}
				}
			}

			return lastResultText;
		}

		/// <summary>
		/// Returns the result passed with the last LeaderboardReset event, and false if none has
		/// been published since this manager was created.
		/// </summary>
		public bool HasReset(out LastLeaderboardData lastLeaderboardData)
		{
			lastLeaderboardData = lastResetLeaderboardData;
			if (lastLeaderboardData == null)
			{
				return false;
			}
			return true;
		}
		#endregion
	}
}
