/*
 * Navigation node that decides whether to show the basement transition popup and attaches it.
 * IsValid requires an Active basement event the user has already seen; if the transition is not
 * done yet, a player with untouched tower progress is moved straight into the basement with no
 * popup, while anyone else gets the popup. A true args value forces the popup within that event
 * check, and a login from an expired Facebook session always suppresses it.
 */
using Jalbelio.Events;
using UnityEngine;
using Jalbelio.Navigation;
using Jalbelio.Tower.Basement;
using Jalbelio.Base;
using DG.Tweening;
using AlraVex;
using Jalbelio.BoardV2;


namespace Jalbelio.Tower.Basement
{
    public class BasementTransitionPopupNode : Node
    {
        BasementTransitionManager transitionManager;

        public override bool IsValid(object args)
        {
            bool isValid = false;

            transitionManager = BasementTransitionManager.Instance;

            DashboardEvents.DashboardEventsManager eventsManager = null;
            // With no events manager delivered by the check below the node stays invalid, and with
            // no tower storage the popup is shown in place of the direct move.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<DashboardEvents.DashboardEventsManager>>(this, (ev) => {
                eventsManager = ev.instance;
            });

            PlayerStorageTowerBase towerStorage = null;
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>>(this, (ev) =>
            {
                towerStorage = ev.instance;
            });

            if (eventsManager != null && eventsManager.GetActiveEvent() != null &&
                eventsManager.GetActiveEventStatus() == DashboardEvents.DashboardEvent.Status.Active && 
                eventsManager.GetActiveEvent().GetUserHasSeenActive() && 
                DashboardEventsBundles.IsBasementEvent(eventsManager.GetActiveEvent().functionalityBundle))
            {
                if(BasementTransitionManager.Instance != null && !BasementTransitionManager.Instance.IsTransitionToBasementComplete())
                {
                    // Example: round 1, score 0, multiplier 1 triggers the direct move; round 1
                    // with score 50 shows the popup.
                    if(towerStorage != null && towerStorage.RoundCurrent == 1 && towerStorage.ScoreCurrentCache == 0 && towerStorage.ScoreMultiplier == 1)
                    {
                        isValid = false;
                        MoveUserToBasementTower();
                    }
                    else
                    {
                        isValid = true;
                    }
                }

                // args is converted through its text with bool.Parse, so it must read as True or
                // False, in any letter case.
                if(args != null && bool.Parse(args.ToString()))
                {
                    isValid = true;
                }
            }

            if (BelriLin.GetMHModule<FacebookMHModule>() != null && FacebookSessionExpiredManager.Instance.UserLoggedInFromSessionExpired())
            {
                isValid = false;
            }

            return isValid;
        }

        private void MoveUserToBasementTower()
        {
            if(transitionManager != null && !transitionManager.IsTransitionToBasementComplete())
            {
                transitionManager.SetBasementSlugAndType();
                transitionManager.StartTransitionToBasement();                
            }
        }

        public override void Attach(MHScreen screen, object args)
        {
            AttachModalWithCallback(GetResourceSlug("TransitionPopup"), screen);
        }

        protected override void CustomModalSetup(GameObject go)
        {
            
        }

        public override void Deattach(MHScreen screen, object args)
        {
           
        }

        public override string GetFeatureSlug()
        {
            return "BasementInventory";
        }
    }
}
