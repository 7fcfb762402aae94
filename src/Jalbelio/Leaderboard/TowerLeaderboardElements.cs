/*
 * Publishes one attach-prefab request per rank row under this object, collects the rank-row view
 * models the setup delegates find, and hands that shared list to the callback. Exceptions are
 * logged, not rethrown.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;
using AlraVex;
using UnityEngine;

namespace Jalbelio.Leaderboard
{
	public class TowerLeaderboardElements : LanmeLia
	{
	    public virtual void AddRankRows(int startOrderInModal, int numberOfRows, Action<List<LeaderboardRankRowViewModel>> callback)
		{
			try
			{
                var rankRowViewModelList = new List<LeaderboardRankRowViewModel>();

                for (int i = 1; i <= numberOfRows; i++)
				{
					// startOrderInModal is captured and bumped inside the delegate, so orders run
					// in the order setups run: start 5 with three rows gives 5, 6, 7, and a prefab
					// without the view model takes no number.
					EventBus.Instance.Publish(new SlotChannel.AttachPrefab("TowerLeaderboard", "rank_row", "rank_row_" + i, new SlotChannel.CustomModalSetup(delegate(GameObject go)
					{
						var prefab = go;
						GameObjectHelper.SetStretched(prefab);
						var viewModel = prefab.GetComponent<TowerLeaderboardRankRowViewModel>();
						if (viewModel != null)
						{
							viewModel.container = prefab.transform.parent.transform;
							viewModel.orderInModalAfterAnim = startOrderInModal;
							rankRowViewModelList.Add(viewModel);

							startOrderInModal++;
						}

					}), gameObject, false));

				}

			    if (callback != null)
			    {
			        callback(rankRowViewModelList);
			    }
			}
			catch (Exception e)
			{
				Debug.LogError(e.Message);
			}
		}
	}
}
