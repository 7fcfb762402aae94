/*
 * Shows an informational popup about scraps. When the modal attaches, the component stores its
 * view model, fills the title and body from localized text, and shows the icon matching the
 * player's current event skin. Both the close button and the OK button finish the view model.
 * ScrapsInfoPopupNode attaches the "ScrapsInfoPopup" modal resource to a screen and reports the
 * BasementInventory feature slug.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using Jalbelio.Navigation;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.Tower.Basement
{
    public class ScrapsInfoPopupModal : LanmeLia, IModalEventListener
    {
        public Text modalTitle;
        public Text modalText;
        
        public GameObject scrapsIconContainer;
        public GameObject candyIconContainer;
        
        private ModalViewModel modalViewModel;
        
        /// <summary>
        /// Attach must come first: it stores the view model that the close and OK handlers finish.
        /// </summary>
        public void AtModalAttach(ModalChannel.AtModalAttach e)
        {
            modalViewModel = e.modalViewModel;
            
            SetScrapsInfo();
            SetScrapsImage();
        }

        public void AtModalShow(ModalChannel.AtModalShow e) { }
        public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e) { }

        public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
        {
            modalViewModel.Finish();
        }

        public void AtModalHide(ModalChannel.AtModalHide e) { }
        public void AtModalDetach(ModalChannel.AtModalDetach e) { }
        public void AtModalEnter(ModalChannel.AtModalEnter e) { }
        public void AtModalExit(ModalChannel.AtModalExit e) { }

        public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e) { }
        public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e) { }
        
        public void SetScrapsInfo()
        {
            modalTitle.text = BasementLocalizations.GetScrapsText(true);
            modalText.text = BasementLocalizations.GetScrapsInfoText();
        }

        public void SetScrapsImage()
        {
             // Each icon shows only for its own skin; any other skin hides both.
             scrapsIconContainer.SetActive(BasementPlayerStorage.Instance.eventSkin == BasementPlayerStorage.EventSkin.Basement);
             candyIconContainer.SetActive(BasementPlayerStorage.Instance.eventSkin == BasementPlayerStorage.EventSkin.TrickOrTreat);
        }
        
        public void OnOKButtonClick()
        {
            modalViewModel.Finish();
        }
    }
    
    public class ScrapsInfoPopupNode : Node
    {
        /// <summary>
        /// Always valid, so the popup opens whatever the arguments.
        /// </summary>
        public override bool IsValid(object args) => true;

        public override void Attach(MHScreen screen, object args)
        {
            // Loads the modal from the "ScrapsInfoPopup" resource slug onto the given screen; args
            // are not used.
            AttachModalWithCallback(GetResourceSlug("ScrapsInfoPopup", null), screen);
        }
        
        protected override void CustomModalSetup(GameObject go) { }

        public override void Deattach(MHScreen screen, object args) { }

        public override string GetFeatureSlug() => "BasementInventory";
    }
}
