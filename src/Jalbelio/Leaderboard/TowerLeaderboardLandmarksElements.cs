/*
 * Builds the landmark leaderboard layout from two holder prefabs, one for rows after the animation
 * and one for rows before, then attaches rank rows into each. AddRankRowsBasedOnData stores the
 * top-four flags first because AddRowContainers picks each holder's slot from them. It then fills
 * the after rows before the before rows with one running order counter. View models found this way
 * go into a field list that the callback receives.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Jalbelio.Events;
using AlraVex;
using UnityEngine;

namespace Jalbelio.Leaderboard
{
	public class TowerLeaderboardLandmarksElements : TowerLeaderboardElements
	{
		public GameObject slotsContainer;

		protected GameObject afterRanksContainer;
		protected GameObject beforeRanksContainer;

		protected bool userInTopFourBefore = false;
		protected bool userInTopFourAfter = false;

		protected List<LeaderboardRankRowViewModel> rankRowViewModelList = new List<LeaderboardRankRowViewModel>();

		public void AddRankRowsBasedOnData(int startOrderInModal, int numberOfRows, bool userInTopFourBefore, bool userInTopFourAfter, Action<List<LeaderboardRankRowViewModel>> callback)
		{
			this.userInTopFourBefore = userInTopFourBefore;
			this.userInTopFourAfter = userInTopFourAfter;
			// Must run after the flags are set and before rows are added, since rows are parented
			// to the container fields its delegates assign.
			AddRowContainers();

			for (int i = 1; i <= numberOfRows; i++)
			{
				AddRowIntoContainer(afterRanksContainer, startOrderInModal, "rank_row_" + i + "_after");
				startOrderInModal++;
			}

			// The counter continues from the after rows: start 0 with four rows gives after 0 to 3
			// and before 4 to 7.
			for (int i = 1; i <= numberOfRows; i++)
			{
				AddRowIntoContainer(beforeRanksContainer, startOrderInModal, "rank_row_" + i + "_before");
				startOrderInModal++;
			}

			if (callback != null)
			{
				callback(rankRowViewModelList);
			}
		}

		protected virtual void AddRowContainers()
		{
			try
			{
				var hloAfterSlotName = "leaderboard_landmarks_holder";
				// A user in the top four gets the top-four holder variant. The instance name takes
				// an _after or _before suffix, so the two holders differ even when both use the
				// same prefab.
				if (userInTopFourAfter)
				{
					hloAfterSlotName = "leaderboard_landmarks_holder_top_four";
				}

				EventBus.Instance.Publish(new SlotChannel.AttachPrefab("TowerLeaderboard", hloAfterSlotName, hloAfterSlotName + "_after", new SlotChannel.CustomModalSetup(delegate(GameObject go)
				{
					afterRanksContainer = go;
					GameObjectHelper.SetStretched(afterRanksContainer);

				}), gameObject, false));

				var hloBeforeSlotName = "leaderboard_landmarks_holder";
				if (userInTopFourBefore)
				{
					hloBeforeSlotName = "leaderboard_landmarks_holder_top_four";
				}

				EventBus.Instance.Publish(new SlotChannel.AttachPrefab("TowerLeaderboard", hloBeforeSlotName, hloBeforeSlotName + "_before", new SlotChannel.CustomModalSetup(delegate(GameObject go)
				{
					beforeRanksContainer = go;
					GameObjectHelper.SetStretched(beforeRanksContainer);

				}), gameObject, false));

			}
			catch (Exception e)
			{
				Debug.LogError(e.Message);
			}
		}

		/// <summary>
		/// Unlike the base class, the caller fixes the order for each row, so a prefab without the
		/// view model still uses up its number.
		/// </summary>
		protected virtual void AddRowIntoContainer(GameObject container, int startOrderInModal, string slotName)
		{
			try
			{
				EventBus.Instance.Publish(new SlotChannel.AttachPrefab("TowerLeaderboard", "rank_row", slotName, new SlotChannel.CustomModalSetup(delegate (GameObject go)
				{
					var prefab = go;
					GameObjectHelper.SetStretched(prefab);
					var viewModel = prefab.GetComponent<TowerLeaderboardRankRowViewModel>();
					if (viewModel != null)
					{
						viewModel.container = prefab.transform.parent.transform;
						viewModel.orderInModalAfterAnim = startOrderInModal;
						rankRowViewModelList.Add(viewModel);
					}

				}), container, false));

			}
			catch (Exception e)
			{
				Debug.LogError(e.Message);
			}
		}

		public bool IsUserInTopFourBefore()
		{
			return userInTopFourBefore;
		}

		public bool IsUserInTopFourAfter()
		{
			return userInTopFourAfter;
		}
	}
}
