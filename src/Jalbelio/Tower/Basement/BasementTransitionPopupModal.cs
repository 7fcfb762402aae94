/*
 * Fills the modal shown when the player is moved into the basement with tower progress and event
 * text, then starts the transition when the modal is dismissed. On attach it takes the transition
 * manager and basement storage singletons, stamps the active event into storage, subscribes to
 * providers for tower storage, leaderboard types and the events manager, and draws the UI from
 * whatever those have delivered. The close button and the OK button both go through Finish, which
 * acts once per modal.
 */
using UnityEngine.UI;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using Jalbelio.Utils;
using Jalbelio.DashboardEvents;
using Jalbelio.Leaderboard;

namespace Jalbelio.Tower.Basement
{
    public class BasementTransitionPopupModal : LanmeLia, IModalEventListener
    {
        public Text infoText;
        public Text floorValue;
        public Text scoreValue;
        public Text multiplierValue;
        public Image floorPainting;
        public Image floorPaintingHOF;

        ILeaderboardTypes ldbTypesManager;
        BasementTransitionManager transitionManager;
        DashboardEventsManager eventsManager;

        ModalViewModel modalViewModel = null;

        PlayerStorageTowerBase towerStorage = null;
        bool modalClosing = false;

        BasementPlayerStorage basementStorage;

        public void AtModalAttach(ModalChannel.AtModalAttach e)
        {
            modalViewModel = e.modalViewModel;

            transitionManager = BasementTransitionManager.Instance;
            basementStorage = BasementPlayerStorage.Instance;
            // Stamps the event slug and type into storage before the UI is drawn; relies on the
            // transition manager already holding an events manager with an active event.
            transitionManager.SetBasementSlugAndType();

            AttachListeners();
            // UI sections whose provider has not delivered by this point are skipped.
            UpdateUI();
        }

        private void AttachListeners()
        {
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>>(this, 
                (ev) => 
                {
                    towerStorage = ev.instance;
                });

            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<ILeaderboardTypes>>(this, (e) => {
				ldbTypesManager = e.instance;
            });

            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<DashboardEventsManager>>(this,
                (ev) =>
                {
                    eventsManager = ev.instance;
                });
        }

        private void UpdateUI()
        {
            if(towerStorage != null)
            {
                floorValue.text = towerStorage.RoundCurrent.ToString();
                scoreValue.text = FormattingUtils.GetFormattedNumberLocalized(towerStorage.ScoreCurrentCache, FormattingUtils.EN_US);
                multiplierValue.text = towerStorage.ScoreMultiplier.ToString();
            }

            if(eventsManager != null && eventsManager.GetActiveEvent() != null)
            {
                // The info text depends on whether the user is new and on the skin taken from the
                // active event's bundle.
                infoText.text = BasementLocalizations.GetTransitionInfoText(IsNewUser(), BasementPlayerStorage.GetEventSkin(eventsManager.GetActiveEvent().functionalityBundle));   
            }

            // Exactly one of the two paintings is shown: the HOF one when the current leaderboard
            // is both a TOW and a HOF type.
            floorPainting.gameObject.SetActive(!IsInHOF());
            floorPaintingHOF.gameObject.SetActive(IsInHOF());
        }

        /// <summary>
        /// Treats the user as new when the tower's total floors equal the basement's total rounds;
        /// missing storage counts as not new.
        /// </summary>
        private bool IsNewUser()
        {
            if(towerStorage != null && basementStorage != null && towerStorage.TotalFloors == basementStorage.totalRounds)
            {
                return true;
            }

            return false;
        }

        private bool IsInHOF()
        {
            if (ldbTypesManager != null && LeaderboardTypes.IsTOWType(ldbTypesManager.GetCurrentLeaderboardType()) && LeaderboardTypes.IsHOFType(ldbTypesManager.GetCurrentLeaderboardType()))
            {
                return true;
            }
            
            return false;
        }

        public void AtModalShow(ModalChannel.AtModalShow e)
        {

        }

        public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
        {
           
        }

        public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
        {
           Finish();
        }

        public void AtModalHide(ModalChannel.AtModalHide e)
        {

        }

        public void AtModalDetach(ModalChannel.AtModalDetach e)
        {
          
        }

        public void AtModalEnter(ModalChannel.AtModalEnter e)
        {
            
        }

        public void AtModalExit(ModalChannel.AtModalExit e)
        {
            
        }

        public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
        {
        }

        public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
        {
            
        }

         public void OnOKButtonClick()
        {
            Finish();
        }


        /// <summary>
        /// modalClosing makes every call after the first do nothing. The transition starts only if
        /// it is not already complete, and before the modal view model is finished.
        /// </summary>
        public void Finish()
        {
            if(modalClosing)
            {
                return;
            }

            modalClosing = true;
            if(transitionManager != null && !transitionManager.IsTransitionToBasementComplete())
            {
                transitionManager.StartTransitionToBasement();
            }

            modalViewModel.Finish();
        }

    }
}
