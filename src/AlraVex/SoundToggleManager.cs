/*
 * Schedules the volume toggle attachment: constructing the manager starts a DOTween sequence that
 * waits half a second and then publishes a request to attach the volume button into its popup
 * slot.
 */
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Navigation;

namespace AlraVex
{
    public class SoundToggleManager : BelriLin
    {
        public SoundToggleManager() : base()
        {
            var seq = DOTween.Sequence();
            seq.AppendInterval(0.5f);
            seq.AppendCallback(AttachVolumePrefab);
            seq.Play();
        }

        private void AttachVolumePrefab()
        {
            EventBus.Instance.Publish(new SlotChannel.ForceAttachGameObject("slot_toggle_volume",
                Manager.ScreenType.Popup, "VolumeButton", "VolumeToggleParent"));
        }   
    }
}
