/*
 * Fills a named slot inside a dashboard-events modal with the prefab matching the active event's
 * state. On attach it shows a loading prefab and subscribes to the manager provider, to status
 * changes and to server refreshes. After the in-animation it asks for a server refresh. Each
 * refresh or status change detaches the current prefab and attaches a new one.
 * GetPrefabSlugForEvent derives the new slugs from the event status at the server timestamp and
 * sets the matching seen flags. On detach it releases the pooled prefab and drops its listeners.
 * Subclasses override the slug rule, the loading step and the failure hook.
 */
#pragma warning disable 618
using System;
using Jalbelio.Base;
using Jalbelio.DashboardEvents;
using Jalbelio.Events;
using Jalbelio.Modals;
using Jalbelio.Navigation;
using UnityEngine;

namespace Jalbelio.DashboardEvents
{
    public class DashboardEventModalAttacher : LanmeLia, IModalEventListener
    {
        /// <summary>
        /// The slot every attach and detach request targets; the loading prefab and the event
        /// prefabs both go here.
        /// </summary>
        public string slotName = "slot_dashboard_event_modal";

        protected DashboardEventsManager dashboardEventsManager;
        protected DashboardEventsManagerMHModule dashboardEventModule;

        protected GameObject dashboardEventModalGO;
        protected DashboardEventModal dashboardEventModal;    
        /// <summary>
        /// Stops ShowLoading from attaching the loading prefab twice; cleared once an event prefab
        /// is attached.
        /// </summary>
        protected bool loading;

        public void AtModalAttach(ModalChannel.AtModalAttach e)
        {
            dashboardEventModule = GetMHModule<DashboardEventsManagerMHModule>();
        
            // The manager arrives through the provider request. GetPrefabSlugForEvent and both
            // status handlers read this field, so they depend on it being set before they run.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<DashboardEventsManager>>(this, (ev) =>
            {
                dashboardEventsManager = ev.instance;
            });
        
            EventBus.Instance.AddListener<DashboardEventsChannel.EventStatusChanged>(this, AtEventStatusChanged);
            EventBus.Instance.AddListener<DashboardEventsChannel.UpdatedEventsFromServer>(this, AtEventsUpdatedFromServer);
            
            ShowLoading();
        }

        private void RemoveCurrentEventFromSlot()
        {
            if (dashboardEventModalGO != null)
            {
                dashboardEventModalGO.SetActive(false);
            }

            // After this the field is null, so AtModalDetach only releases the prefab attached
            // most recently.
            dashboardEventModalGO = null;
            EventBus.Instance.Publish(new SlotChannel.DetachPrefab(slotName, null));
        }

        protected virtual void ShowLoading()
        {
            if (loading)
            {
                return;
            }
            
            loading = true;
            EventBus.Instance.Publish(
                new SlotChannel.AttachPrefab("DashboardEvents", "loading", slotName, go =>
                {
                    GameObjectHelper.SetStretched(go);
                }, gameObject));
        }

        private void GetEventsFromServer(bool forceUpdate)
        {
            EventBus.Instance.Publish(new DashboardEventsChannel.UpdateEventsDataFromServer(forceUpdate));
        }

        private void AtEventStatusChanged(DashboardEventsChannel.EventStatusChanged e)
        {
            // Limited-supply events go back to loading and force a server refresh, and the prefab
            // is rebuilt in AtEventsUpdatedFromServer. Other events are rebuilt at once from the
            // manager's active event.
            if (e.dashboardEvent.HasLimitedSupply())
            {
                ShowLoading();
                GetEventsFromServer(true);
            }
            else
            {
                RemoveCurrentEventFromSlot();
                AddEventPrefabIntoSlot(dashboardEventsManager.GetActiveEvent());
            }
        }

        private void AtEventsUpdatedFromServer(DashboardEventsChannel.UpdatedEventsFromServer e)
        {
            RemoveCurrentEventFromSlot();
            AddEventPrefabIntoSlot(dashboardEventsManager.GetActiveEvent());
        }
        
        /// <summary>
        /// Clears the loading flag first, so a later ShowLoading can attach the loading prefab
        /// again even if this attach fails.
        /// </summary>
        protected void AddEventPrefabIntoSlot(DashboardEvent activeDashboardEvent)
        {
            loading = false;
            // On any exception the method retries with a null event, which resolves to the
            // "no_event" panel. If attaching that panel throws as well, the error is only logged.
            try
            {
                var prefabSlugs = GetPrefabSlugForEvent(activeDashboardEvent);
                // A null slug means no prefab applies. The base then does nothing, while the popup
                // subclass closes its modal.
                if (prefabSlugs != null)
                {
                    Logger.Info("Attaching " + prefabSlugs);
                    EventBus.Instance.Publish(new SlotChannel.AttachPrefab(prefabSlugs, slotName, go =>
                    {
                        // Runs when the slot system delivers the instance. The event passed in is
                        // captured, while the manager is read from the field at callback time.
                        dashboardEventModalGO = go;
                        GameObjectHelper.SetStretched(dashboardEventModalGO);
                        dashboardEventModal = dashboardEventModalGO.GetComponent<DashboardEventModal>();
                        if (dashboardEventModal != null)
                        {
                            dashboardEventModal.InitModalWithEvent(activeDashboardEvent, dashboardEventsManager);
                        }
                    }, gameObject));
                }
                else
                {
                    DoActionIfFailedToAttachPrefab();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                if (activeDashboardEvent != null)
                {
                    AddEventPrefabIntoSlot(null);
                }
            }
        }

        /// <summary>
        /// Builds slugs from status and bundle. For example, an Active magic_discover event not
        /// completed by the user gives status active_magic_discover, with a name of magic_discover_
        /// followed by the config's project code. A missing or disabled module, a null event or a
        /// null countdown yields the no_event slugs rather than null.
        /// </summary>
        protected virtual FeatureSkinElementSlugs GetPrefabSlugForEvent(DashboardEvent activeDashboardEvent)
        {
            var status = string.Empty;
            var bundle = string.Empty;
            if (dashboardEventModule == null || dashboardEventModule.enabled.AsBool == false || activeDashboardEvent == null || activeDashboardEvent.countdown == null)
            {
                bundle = status = "no_event";
            }
            else
            {
                bundle = DashboardEventsBundles.GetPrefabId(activeDashboardEvent.functionalityBundle);
                int timestamp = dashboardEventsManager.GetTimestampManager().GetServerTimestamp();
                // The seen flags set in these branches are what DashboardEventPopupNode later
                // checks to decide whether a popup still needs showing.
                if (activeDashboardEvent.GetCurrentStatus(timestamp) == DashboardEvent.Status.PreEvent)
                {
                    activeDashboardEvent.SetUserHasSeenPreEvent(true);
                    
                    status = "pre_" + bundle;
                }
                else if (activeDashboardEvent.GetCurrentStatus(timestamp) == DashboardEvent.Status.Active)
                {
                    activeDashboardEvent.SetUserHasSeenActive(true);

                    // While hasEventCompleted is false, only basement-type bundles (trick-or-treat
                    // included) can show the completed prefab. Once it is true, any bundle
                    // completed by the user shows it.
                    if (activeDashboardEvent.hasEventCompleted == false)
                    {
                        if (DashboardEventsBundles.IsBasementEvent(activeDashboardEvent.functionalityBundle) && activeDashboardEvent.IsEventCompletedByUser())
                        {
                            activeDashboardEvent.SetUserHasSeenComplete(true);
                            status = "completed_" + bundle;
                        }
                        else
                        {
                            status = "active_" + bundle;
                        }
                    }
                    else if (activeDashboardEvent.IsEventCompletedByUser() == false)
                    {
                        status = "active_" + bundle;
                    }
                    else
                    {
                        activeDashboardEvent.SetUserHasSeenComplete(true);
                        status = "completed_" + bundle;
                    }
                }
                else if (activeDashboardEvent.GetCurrentStatus(timestamp) == DashboardEvent.Status.PostEvent && activeDashboardEvent.GetUserHasSeenActive())
                {
                    activeDashboardEvent.SetUserHasSeenPostEvent(true);

                    if (activeDashboardEvent.hasEventCompleted == false)
                    {
                        status = "post_" + bundle;    
                    }
                    else if (activeDashboardEvent.IsEventCompletedByUser() == false)
                    {
                        status = "post_" + bundle;
                    }
                    else
                    {
                        activeDashboardEvent.SetUserHasSeenComplete(true);
                        status = "completed_" + bundle;
                    }
                }
                else if (activeDashboardEvent.GetCurrentStatus(timestamp) == DashboardEvent.Status.Finished)
                {
                    status = "finished_" + bundle;
                }
                else
                {
                    bundle = status = "no_event";
                }
            }

            // Once a branch has run, status is never empty here; this catches an empty bundle,
            // which happens when GetPrefabId returned null or empty.
            if (string.IsNullOrEmpty(status) || string.IsNullOrEmpty(bundle))
            {
                return null;
            }
            return new FeatureSkinElementSlugs("DashboardEvents", status, bundle + "_" + ConfigManager.ConfigMain.projectCode);
        }

        /// <summary>
        /// Called when GetPrefabSlugForEvent returns null; the base leaves the slot as it is.
        /// </summary>
        protected virtual void DoActionIfFailedToAttachPrefab()
        {
        }

        protected virtual bool ShouldGetEventsFromServerWhenOpening()
        {
            return true;
        }

        #region IModalEventListener implementation
        public void AtModalShow(ModalChannel.AtModalShow e){}
        public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e){}
        public void AtModalClickClose(ModalChannel.AtModalTouchClose e){}
        public void AtModalHide(ModalChannel.AtModalHide e){}
        public void AtModalDetach(ModalChannel.AtModalDetach e)
        {
	        if (dashboardEventModalGO != null)
	        {
		        // Only instances carrying an IPoolRelease are handed back; others are left as they
		        // are.
		        var poolRelease = dashboardEventModalGO.GetComponent<IPoolRelease>();
		        if (poolRelease != null)
		        {
			        poolRelease.ReleaseObject();
		        }
            }

            EventBus.Instance.RemoveAllListeners(this);
        }
        public void AtModalEnter(ModalChannel.AtModalEnter e){}
        public void AtModalExit(ModalChannel.AtModalExit e){}
        public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
        {
            // The base always asks for a non-forced refresh once the modal is fully shown; the
            // popup subclass skips this step.
            if (ShouldGetEventsFromServerWhenOpening())
            {
                GetEventsFromServer(false);
            }
        }

        public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
        {
        }
        #endregion
    }
}
