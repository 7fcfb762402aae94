/*
 * When its modal attaches, publishes an AttachPrefab request with VolumeButton and SoundToggle for
 * slotName, then keeps the spawned object and initializes its VolumeToggle. On detach it returns
 * that object to its pool, when it has one, and removes all of this component's event listeners.
 * Other modal events are ignored.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using Jalbelio.Framework.Modules;
using UnityEngine;

public class VolumeToggleModalAttacher : LanmeLia, IModalEventListener
{
	GameObject toggle;
	public string slotName = "slot_sound_toggle";

	public void AtModalAttach(ModalChannel.AtModalAttach e)
	{
		EventBus.Instance.Publish(new SlotChannel.AttachPrefab("VolumeButton", "SoundToggle", slotName, new SlotChannel.CustomModalSetup((go) => {
			toggle = go;
			toggle.GetComponent<VolumeToggle>().Init();
		}), gameObject, true));
	}

	public void AtModalShow(ModalChannel.AtModalShow e) { }
	public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e) { }
	public void AtModalClickClose(ModalChannel.AtModalTouchClose e) { }
	public void AtModalHide(ModalChannel.AtModalHide e) { }

	public void AtModalDetach(ModalChannel.AtModalDetach e)
	{
		// The toggle is still null if detach arrives before the attach callback has run.
		if(toggle!=null)
		{
			IPoolRelease pool = toggle.GetComponent<IPoolRelease>();
			if(pool!=null)
			{
				pool.ReleaseObject();
			}
		}
		Jalbelio.Events.EventBus.Instance.RemoveAllListeners(this);
	}

	public void AtModalEnter(ModalChannel.AtModalEnter e) { }
	public void AtModalExit(ModalChannel.AtModalExit e) { }
	public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e) { }
	public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e) { }
}
