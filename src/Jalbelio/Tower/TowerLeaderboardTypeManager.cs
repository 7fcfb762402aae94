/*
 * Chooses which tower leaderboard type applies, combining the hall-of-fame storage flag with
 * whether an event leaderboard is valid. The constructor subscribes to game start and to providers
 * for storage, dashboard events and the CIL manager, then publishes itself as the
 * ILeaderboardTypes provider. An event leaderboard is valid when the active dashboard event has a
 * separate leaderboard and an Active status. That answer is saved to a CIL custom field and read
 * back when no dashboard manager has arrived. GetLeaderboardTypeForCurrentGame uses the flag
 * captured at game start, while GetCurrentLeaderboardType re-evaluates on each call.
 */
using Jalbelio.Base;
using Jalbelio.CIL;
using Jalbelio.DashboardEvents;
using Jalbelio.Events;
using Jalbelio.Leaderboard;
using System;
using UnityEngine;

namespace Jalbelio.Tower
{
    public class TowerLeaderboardTypeManager : BelriLin, ILeaderboardTypes
    {
        /// <summary>
        /// Key of the CIL custom data field that remembers whether the last leaderboard was the
        /// event one.
        /// </summary>
        private const string isLastLeaderboardTypeKey = "is_last_ldb_event_type";

        /// <summary>
        /// Snapshot taken at StartGame so a round keeps its leaderboard type even if the event ends
        /// mid-round.
        /// </summary>
        private bool roundStartedWithEventLdb = false;
        private DashboardEventsManager dashboardEventsManager;
        private PlayerStorageTowerBase storageManager;
        private CILManager cilManager;

        public TowerLeaderboardTypeManager()
        {
            EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtGameStart);
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>>(this, (StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase> e) => { storageManager = e.instance; });
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<DashboardEventsManager>>(this, (StickyChannel.ProviderRequestAsync<DashboardEventsManager> ev) => { dashboardEventsManager = ev.instance; });
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<CILManager>>(this, (StickyChannel.ProviderRequestAsync<CILManager> ev) => { cilManager = ev.instance; });

            EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<ILeaderboardTypes>(this));
        }

        public LeaderboardTypes.Types GetCurrentLeaderboardType()
        {
            // Outcomes: HOF and valid event give TOWER_EVENT_HOF, event only gives
            // TOWER_EVENT_DAILY, HOF only gives TOWER_HOF, neither gives TOWER_DAILY.
            LeaderboardTypes.Types ldbType = GetDefaultLeaderboardType();

            if (IsEventLeaderboardValid())
            {
                if (IsInHofTournament())
                {
                    ldbType = LeaderboardTypes.Types.TOWER_EVENT_HOF;
                }
                else
                {
                    ldbType = LeaderboardTypes.Types.TOWER_EVENT_DAILY;
                }
            }

            return ldbType;
        }

        void AtGameStart(GameChannel.StartGame ev)
        {
            roundStartedWithEventLdb = IsEventLeaderboardValid();
        }

        /// <summary>
        /// Besides answering, this writes the result to CIL whenever the dashboard manager is
        /// known, so the stored field follows the live state.
        /// </summary>
        bool IsEventLeaderboardValid()
        {
            if (dashboardEventsManager != null)
            {
                DashboardEvent dashEvent = dashboardEventsManager.GetActiveEvent();
                if (dashEvent != null && dashEvent.separateLeaderboard && dashboardEventsManager.GetActiveEventStatus() == DashboardEvent.Status.Active)
                {
                    SaveIsLastLdbEventTypeInCIL(true);
                    return true;
                }
                else
                {
                    SaveIsLastLdbEventTypeInCIL(false);
                    return false;
                }
            }
            else
            {
                // Without a dashboard manager the last saved answer is used, or false if none is
                // stored.
                return IsLastLdbEventTypeInCIL();
            }
        }

        public LeaderboardTypes.Types GetLeaderboardTypeForCurrentGame()
        {
            LeaderboardTypes.Types ldbType = GetDefaultLeaderboardType();

            if (roundStartedWithEventLdb)
            {
                if (IsInHofTournament())
                {
                    ldbType = LeaderboardTypes.Types.TOWER_EVENT_HOF;
                }
                else
                {
                    ldbType = LeaderboardTypes.Types.TOWER_EVENT_DAILY;
                }
            }

            return ldbType;
        }

        private bool IsInHofTournament()
        {
            // A missing storage manager counts as not in a hall-of-fame tournament, giving the
            // daily types.
            if (storageManager != null && storageManager.HallOfFameTournament)
            {
                return true;
            }
            return false;
        }

        private LeaderboardTypes.Types GetDefaultLeaderboardType()
        {
            if (IsInHofTournament())
            {
                return LeaderboardTypes.Types.TOWER_HOF;
            }
            return LeaderboardTypes.Types.TOWER_DAILY;
        }

        bool IsLastLdbEventTypeInCIL()
        {
            try
            {
                // Each link in the chain is checked, and a null indexer result means the field has
                // not been stored; any exception is logged and read as false.
                if (cilManager != null && cilManager.currentDocument != null && cilManager.currentDocument.projectCustomDataFields != null && cilManager.currentDocument.projectCustomDataFields[isLastLeaderboardTypeKey] != null)
                {
                    bool isLastEventTypeEvent = cilManager.currentDocument.projectCustomDataFields[isLastLeaderboardTypeKey].AsBool;
                    return isLastEventTypeEvent;
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("IsLastLdbEventTypeInCIL: " + ex);
                return false;
            }
            return false;
        }

        void SaveIsLastLdbEventTypeInCIL(bool isEventType)
        {
            // An update is published only when the value differs from the stored one; the value is
            // sent as the string from bool.ToString, "True" or "False".
            if (isEventType != IsLastLdbEventTypeInCIL())
            {
                EventBus.Instance.Publish(new CilEventChannel.CustomDataUpdated(isLastLeaderboardTypeKey, isEventType.ToString(), true));
            }
        }
    }
}
