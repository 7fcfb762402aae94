using Jalbelio.Events;
using Jalbelio.Modals;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The modal base's close button: a tap asks the modal's content to close (AtModalTouchClose on
/// the modal's bus), and is announced on the shared bus for the click sound.
/// </summary>
public class ModalCloseButton : MonoBehaviour, IPointerClickHandler
{
	public void OnPointerClick(PointerEventData eventData)
	{
		ModalViewModel modalView = GetComponentInParent<ModalViewModel>();
		modalView.GetModel().myBus.Publish(new ModalChannel.AtModalTouchClose(false));
		EventBus.Instance.Publish(new ModalChannel.AtModalTouchClose(false));
	}
}
