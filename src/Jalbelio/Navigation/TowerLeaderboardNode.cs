/*
 * Decides whether the tower leaderboard modal should be shown, and sets it up when attached.
 * IsValid either takes a boolean argument as a direct answer, or gathers the tournament manager,
 * leaderboard manager, stored score and leaderboard type through event bus provider listeners. It
 * then weighs the game result, the stored score against the leaderboard points, and the rank-up
 * state. A move to a new leaderboard blocks display. The autoHide and forceDisableRankUpAnimation
 * flags set in IsValid are read later by CustomModalSetup, so they carry state between the two
 * calls.
 */
using System;
using System.Collections.Generic;
using Jalbelio.Events;
using Jalbelio.Leaderboard;
using Jalbelio.TelvoZo;
using Jalbelio.Tower;
using AlraVex;
using UnityEngine;

namespace Jalbelio.Navigation {
	/// <summary>
	/// Tower leaderboard.
	/// </summary>
	public class TowerLeaderboardNode : Node {

		TowerTournamentManager tournamentManager;

		ILeaderboardTypes ldbTypesManager;
		/// <summary>
		/// Used here only to read alreadyMovingUserToNewLdb.
		/// </summary>
		TowerLeaderboardManager ldbManager;

		bool autoHide = true;
		bool hasRankUpdate;
		
		bool forceDisableRankUpAnimation = false;

		/// <summary>
		/// Set by a LeaderboardReset event and cleared after one IsValid check, so it blocks a
		/// single evaluation.
		/// </summary>
		bool movingToNewLeaderboard = false;

		//-----------------------------
		// Node Overriden Methods
		//-----------------------------
		public TowerLeaderboardNode() : base() {
		}
		
		public override bool IsValid(object args) {

			autoHide = true;
			forceDisableRankUpAnimation = false;

			//Checks if the flag is set
			if (args != null && args is Boolean) {
				autoHide = false;
				forceDisableRankUpAnimation = true;
				return (bool)args;
			}

			if (tournamentManager == null) {
				EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(
					this, (e) => {
						tournamentManager = e.instance as TowerTournamentManager;
					}
				);
			}

			// If no tournament manager has been delivered by this point, the node is not shown.
			if (tournamentManager == null) {
				return false;
			}

			bool isValid = false;
			long currentScore = 0;
			long leaderboardScore = 0;

			LeaderboardRanksServerData serverData = null;

			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<LeaderboardBase>>(
				this, (e) => {
					ldbManager = (TowerLeaderboardManager)e.instance;
				}
			);
			
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>>(
				this, (e) => {
					currentScore = e.instance.ScoreCurrentMemory;
				}
			);
			
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<ILeaderboardTypes>>(
				this, (ev) => {
					ldbTypesManager = ev.instance;
				}
			);

			// Reads ldbTypesManager, which the ILeaderboardTypes listener registered just before
			// is meant to supply.
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<LeaderboardBase>>(
				this, (e) => {
					if (e.instance.rankRequestInprogress) {
					}
					serverData = e.instance.GetLatestRank(ldbTypesManager.GetCurrentLeaderboardType());
					if (serverData != null) {
						long? points = serverData.GetCurrentVersionPoints();
						if (points.HasValue) {
							leaderboardScore = points.Value;
						}
					}
					// hasRankUpdate stays false when there are no ranks for the current
					// leaderboard type.
					hasRankUpdate = e.instance.HasRanksFor(ldbTypesManager.GetCurrentLeaderboardType()) ? e.instance.GetLatestRank(ldbTypesManager.GetCurrentLeaderboardType()).UserIsInLeaderboardAndHasRankUpAnimation() : false;
				}
			);

			//Registration for the event LeaderboardReset. If we receive that event while the user
			//is being moved to a new leaderboard, we don't want to show up the leaderboard.
			EventBus.Instance.AddListener<LeaderboardChannel.LeaderboardReset> (this, (e) => {
				if (e.movingToNewLeaderboard) {
					movingToNewLeaderboard = true;
				}
			});

			if (serverData != null) {
				EndGameResultTower result = (EndGameResultTower)tournamentManager.GetGameResult();
				Log("isAnyWin=" + result.IsAnyWin());
				// A non-winning result is valid as soon as server rank data exists.
				if (result.IsAnyWin()) {
					Log("hasRankUpdate=" + hasRankUpdate + " validScore=" + (currentScore >= leaderboardScore));
					// Example: stored score 1200 and leaderboard points 1000 with a rank update
					// gives valid, while a stored score of 0 is always invalid here.
					if (serverData != null && currentScore !=0 && currentScore >= leaderboardScore && hasRankUpdate) {
						isValid = true;
					}
				} else {
					isValid = true;
				}
			}
			bool alreadyMoving = ldbManager != null && ldbManager.alreadyMovingUserToNewLdb;
			Log("alreadyMoving=" + alreadyMoving + " movingToNewLeaderboard=" + movingToNewLeaderboard);
			if (alreadyMoving || movingToNewLeaderboard) {
				isValid = false;
			}
			if (movingToNewLeaderboard) {
				movingToNewLeaderboard = false;
			}
			Log("Isvalid = " + isValid);
			return isValid;
		}
		
		public override void Attach (MHScreen screen, object args) {
			AttachModalWithCallback(GetResourceSlug("Modal", null), screen);
		}

		/// <summary>
		/// Applies the flags from the most recent IsValid call to the created modal.
		/// </summary>
		protected override void CustomModalSetup(GameObject go){
			if(autoHide){
				go.GetComponent<TowerLeaderboardModal>().EnableAutoHide();
			}
			if (forceDisableRankUpAnimation) {
				go.GetComponent<TowerLeaderboardModal>().ForceDisableRankUpAnimation();
			}
		}
		
		public override void Deattach(MHScreen screen, object args) {
			// Only autoHide is reset here, while forceDisableRankUpAnimation is reset at the start
			// of the next IsValid.
			autoHide = true; //Reset to default value
		}
		
		public override string GetFeatureSlug() {
			return "TowerLeaderboard";
		}
		
		public override NodeResources GetResourcePaths(){
			return new NodeResources(new List<ResourceOptions>() {
				new ResourceOptions(GetResourceSlug("Modal", null), ResourceType.Required, 1, true),
				new ResourceOptions(new FeatureSkinElementSlugs("Avatar", "Avatar", (string)null), ResourceType.Pooled, 4, true)
			});
		}
	}
}
