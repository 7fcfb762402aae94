/*
 * Adds a battery-saver switch to a modal each time the modal attaches, by publishing a request to
 * attach a prefab under this object. The prefab callback sets the switch to the stored setting and
 * subscribes to its changes. Each change writes the setting and publishes an update event. When
 * the modal detaches, the attached object goes back through its pool component.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using Jalbelio.UI;
using AlraVex;
using UnityEngine;
using UnityEngine.Events;
using MHUserProfileSettingsChannel = AlraVex.UserProfileSettingsChannel;

namespace Jalbelio.BatterySaver
{
    public class BatterySaverToggleModalAttacher : LanmeLia, IModalEventListener
    {
        /// <summary>
        /// Unlike the auto-hint and auto-win attachers, these slugs are private, and attaching is
        /// tied only to the modal attach event.
        /// </summary>
        private string skinSlug = "BatterySaver";
        private string resourceSlug = "battery_saver_toggle";
        private GameObject toggleGO;

        public void AtModalAttach(ModalChannel.AtModalAttach e)
        {
            AttachToggle();
        }

        public void AtModalShow(ModalChannel.AtModalShow e)
        {
        }

        public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
        {
        }

        public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
        {
        }

        public void AtModalHide(ModalChannel.AtModalHide e)
        {
        }

        public void AtModalDetach(ModalChannel.AtModalDetach e)
        {
            // toggleGO is set only when the callback found a DraggableToggle, so a missing prefab
            // or switch leaves nothing to release.
            if (toggleGO != null)
            {
                IPoolRelease poolableToggle = toggleGO.GetComponent<IPoolRelease>();
                if (poolableToggle != null)
                    poolableToggle.ReleaseObject();
            }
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

        private void AttachToggle()
        {
            EventBus.Instance.Publish(new SlotChannel.AttachPrefab(skinSlug, resourceSlug, resourceSlug,
                (GameObject go) =>
                {
                    if (go == null)
                        return;

                    go.SetActive(true);
                    DraggableToggle switchButton = go.GetComponentInChildren<DraggableToggle>();
                    if (switchButton == null)
                        return;

                    switchButton.SetValue(UserProfileSettings.BatterySaverSetting);
                    // The listener is added after SetValue, so applying the stored value does not
                    // trigger a write or an event.
                    switchButton.onValueChanged.AddListener(newValue =>
                    {
                        // Ignores reports that match the stored value, so repeated values neither
                        // rewrite the setting nor publish again.
                        if (newValue != UserProfileSettings.BatterySaverSetting)
                        {
                            UserProfileSettings.BatterySaverSetting = newValue;
                            EventBus.Instance.Publish(new MHUserProfileSettingsChannel.BatterySaver(newValue));
                        }
                    });

                    toggleGO = go;
                }, this.gameObject, true));
        }
    }
}
