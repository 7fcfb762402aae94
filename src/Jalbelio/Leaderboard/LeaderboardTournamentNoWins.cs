/*
 * Adds a first-place row to the tournament's no-wins leaderboard and chooses which empty-state
 * panel is visible. AddFirstPlaceRow asks the event bus to attach a row prefab under this object.
 * It captures the row's view model in the setup callback and hides the row when there is no
 * first-place data. It then listens for the leaderboard provider and shows the no-data panel when
 * the last ranks request failed, or the no-wins panel otherwise.
 */
using System;
using AlraVex;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Leaderboard;
using UnityEngine;

namespace Jalbelio.Leaderboard
{
    public class LeaderboardTournamentNoWins : TowerLeaderboardNoWins
    {
        public GameObject noWinsContainer;
        public GameObject noDataContainer;

        public override LeaderboardRankRowViewModel AddFirstPlaceRow(LeaderboardRanksRow firstPlaceRanksRow)
        {
            // Stays null unless the prefab setup callback below has run before this method
            // returns; the caller then gets null even when a first-place row exists.
            TowerLeaderboardRankRowViewModel rowRankViewModel = null;

            try
            {
                EventBus.Instance.Publish(
                    new SlotChannel.AttachPrefab("LeaderboardTournament", "rank_row", "rank_row_no_wins",
                                                 new SlotChannel.CustomModalSetup((go) =>
                                                                                  {
                                                                                      var aux = go as GameObject;
                                                                                      GameObjectHelper
                                                                                          .SetStretched(aux);
                                                                                      rowRankViewModel = aux
                                                                                          .GetComponent<
                                                                                              TowerLeaderboardRankRowViewModel
                                                                                          >();

                                                                                      // With no first-place data the prefab is still
                                                                                      // attached but deactivated. It is deactivated only
                                                                                      // when the prefab carries the row view model;
                                                                                      // without it the object stays active.
                                                                                      if (rowRankViewModel != null &&
                                                                                          firstPlaceRanksRow == null)
                                                                                      {
                                                                                          aux.SetActive(false);
                                                                                      }
                                                                                  }), gameObject
                    )
                );
            }
            catch (Exception e)
            {
                // A failed attach logs the message and returns null early, so the panel listener
                // below is never registered.
                Debug.LogError(e.Message);
                return null;
            }

            // Both panels must be assigned; if either is missing, neither panel is ever toggled.
            if (noWinsContainer != null && noDataContainer != null)
            {
                EventBus.Instance.AddListener<ProviderRequestAsync<LeaderboardBase>>(this,
                    (e) =>
                    {
                        // The two panels are always set as opposites, so after each provider
                        // update exactly one of them is active.
                        if (e.instance.lastRanksCallFailed)
                        {
                            noWinsContainer.SetActive(false);
                            noDataContainer.SetActive(true);
                        }
                        else
                        {
                            noWinsContainer.SetActive(true);
                            noDataContainer.SetActive(false);
                        }
                    }
                );
            }

            if (firstPlaceRanksRow != null)
            {
                return rowRankViewModel;
            }

            return null;
        }
    }
}
