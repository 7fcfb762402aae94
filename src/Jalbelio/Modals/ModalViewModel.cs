using Jalbelio.Events;
using Jalbelio.Navigation;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Jalbelio.Modals
{
    /// <summary>
    /// The modal base (prefab MHModal/modal_base): an overlay, the close button and the holder
    /// the content goes into. Finish closes the modal's screen through navigation.
    /// </summary>
    public class ModalViewModel : MonoBehaviour
    {
        public MHScreen screen;
        public Node node;
        public GameObject myContentGO;
        public ModalInsertable modalContent;
        public GameObject closeButton;

        private Modal model;
        private string layer;

        public void Init(ModalOptions modalOptions, string layer)
        {
            this.layer = layer;
            model = new Modal();
        }

        public Modal GetModel()
        {
            return model;
        }

        public void ShowCloseButton()
        {
            closeButton.SetActive(true);
        }

        public void HideCloseButton()
        {
            closeButton.SetActive(false);
        }

        /// <summary>
        /// The content is done: announces the exit and asks navigation to close the screen.
        /// Later calls do nothing.
        /// </summary>
        public void Finish()
        {
            if (model.CurrentStatus.HasValue)
            {
                return;
            }

            model.CurrentStatus = Modal.Status.Finished;
            model.myBus.Publish(new ModalChannel.AtModalExit());
            EventBus.Instance.Publish(new NavigationChannel.Close(screen));
        }
    }

    /// <summary>
    /// The modal base's overlay: a tap on it reaches the content as AtModalClickOverlay.
    /// </summary>
    public class ModalOverlay : MonoBehaviour, IPointerClickHandler
    {
        public void OnPointerClick(PointerEventData eventData)
        {
            GetComponentInParent<ModalViewModel>().GetModel().myBus.Publish(new ModalChannel.AtModalClickOverlay());
        }
    }
}
