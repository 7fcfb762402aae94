/*
 * Fills the top bar of the game or tree modal. Start defaults holder to its own transform and
 * publishes slot requests for the tournament score, multiplier and round prefabs, whose slot names
 * take a "game_" or "tree_" prefix. The attach callbacks rename the instances and, in the tree
 * modal, set each view's animateAtStart and useOldValue from the tournament round state.
 * StartScoreTransitionAnimation then flies the score's leaderboard container to its destination
 * while sliding the holder off screen.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using AlraVex;
using System;
using UnityEngine;
using DG.Tweening;

namespace Jalbelio.Solitaire.Championships
{
	public class GameTopHolderManager : LanmeLia
	{
		public enum ParentModal
		{
			Game,
			Tree
		}

		public Transform scoreTransitionAnimationDestination;
		public Transform holder;
		/// <summary>
		/// Filled by the sticky provider listener; while it is null both round checks return false.
		/// </summary>
		BaseTournamentManager tournamentManager;

		public ParentModal parentModalType;
		/// <summary>
		/// The score view's leaderboard container, captured in the score prefab callback;
		/// StartScoreTransitionAnimation needs it to be set first.
		/// </summary>
		GameObject scoreGO;

		public float outOfScreenYOffset = 500f;
		public float outAnimationDuration = 1f;
		public float scoreToLeaderboardAnimationDuration = 1f;

		void Start()
		{
			// Registered ahead of the slot requests, whose callbacks read tournamentManager
			// through IsFirstRound and IsLastRound.
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, e => {
				tournamentManager = e.instance;
			});

			if (holder == null) 
			{
				holder = transform;
			}

			AttachTournamentScorePrefab ();
			AttachMultiplierPrefab ();
			AttachRoundPrefab ();
		}

		void OnDestroy()
		{
			EventBus.Instance.RemoveAllListeners (this);
		}

		private void AttachTournamentScorePrefab()
		{
			EventBus.Instance.Publish (new SlotChannel.AttachPrefab ("ScoreText", "GameTournamentScoreContainer", GetSlotPrefix () + "tournament_score_slot", delegate(GameObject go) 
			{
				go.name = "GameTournamentScore";
				scoreGO = go.GetComponent<GameTournamentScoreView>().containerForLeaderboard;
			}));
		}

		private void AttachMultiplierPrefab()
		{
			EventBus.Instance.Publish (new SlotChannel.AttachPrefab ("ScoreText", "GameMultiplierContainer", GetSlotPrefix () + "multiplier_slot", delegate(GameObject go) 
				{
                    go.name = "GameMultiplier";
                    var multiplier = go.GetComponent<GameMultiplierView>();
                    // In the tree modal only: after the final, the pre-win multiplier stays still;
                    // in round 1 the current value animates in; in later rounds the label goes
                    // from the old value to the current one.
                    if (parentModalType == ParentModal.Tree)
                    {
                        if (IsLastRound())
                        {
                            multiplier.animateAtStart = false;
                            multiplier.useOldValue = true;
                        }
                        else if (IsFirstRound())
                        {
                            multiplier.animateAtStart = true;
                            multiplier.useOldValue = false;
                        }
                        else
                        {
                            multiplier.animateAtStart = true;
                            multiplier.useOldValue = true;
                        }
                    }
				}));
		}

		private void AttachRoundPrefab()
		{
			EventBus.Instance.Publish (new SlotChannel.AttachPrefab ("ScoreText", "GameRoundContainer", GetSlotPrefix () + "round_slot", delegate(GameObject go) 
				{
                    go.name = "GameRound";
                    var round = go.GetComponent<GameRoundView>();
                    if (parentModalType == ParentModal.Tree)
                    {
                        // After the final, the current round is shown without animation; otherwise
                        // the previous round animates to the current one.
                        if (IsLastRound())
                        {
                            round.animateAtStart = false;
                            round.useOldValue = false;
                        }
                        else
                        {
                            round.animateAtStart = true;
                            round.useOldValue = true;
                        }
                    }
				}));
		}
			
		private string GetSlotPrefix()
		{
			switch(parentModalType)
			{
				case ParentModal.Game:
					return "game_";
				case ParentModal.Tree:
					return "tree_";
				default:
					// Any other enum value has no slot prefix and throws here. Example: Tree with
					// "round_slot" gives "tree_round_slot".
					throw new ArgumentOutOfRangeException ("parentModalType");
			}
		}

        private bool LastGameWasDraw()
		{
			if (tournamentManager != null && 
				tournamentManager.GetGameResult () != null && 
				tournamentManager.GetGameResult ().GetResult () == ResultType.Draw) 
			{
				return true;
			}

			return false;
		}

        private bool IsFirstRound()
        {
            if (tournamentManager != null && 
                tournamentManager.GetCurrentTournamentModel() != null && 
                tournamentManager.GetCurrentTournamentModel().GetRoundNumber() == 1)
            {
                return true;
            }

            return false;
        }

        private bool IsLastRound()
        {
            if (tournamentManager != null &&
                tournamentManager.GetCurrentTournamentModel() != null &&
                tournamentManager.GetCurrentTournamentModel().IsFinishedWithFinalePlayed())
            {
                return true;
            }

            return false;
        }

		public void StartScoreTransitionAnimation()
		{
			NodeTransitionCommonElement nodeTransitionCommonElement = scoreGO.AddComponent<NodeTransitionCommonElement> ();
			nodeTransitionCommonElement.commonId = "tournament_score";
			// Passing true keeps the world position, so the tween starts from where the score was
			// shown.
			scoreGO.transform.SetParent (scoreTransitionAnimationDestination, true);
			scoreGO.SetActive (true);

			Vector3 newPosition = scoreTransitionAnimationDestination.position;
			scoreGO.transform.DoMoveXY (newPosition, scoreToLeaderboardAnimationDuration, Ease.Linear).Play ();

			MoveOffScreen (outAnimationDuration);
		}

		private void MoveOffScreen(float duration)
		{
			// SetRelative adds the offset to the current local Y, so with the default of 500 a
			// holder at 0 ends at 500; the true argument snaps the position to whole values.
			holder.DOLocalMoveY (outOfScreenYOffset, duration, true).SetRelative ();
		}

	}
}
