/*
 * Adds an auto-hint switch to a modal by publishing a request to attach a prefab under this
 * object. The request is sent either at Start or once the modal's in-animation finishes, as
 * attachToggleAtStart selects. The prefab callback sets the switch to the stored setting and
 * subscribes to its changes, each of which writes the setting and publishes an update event. When
 * the modal detaches, the attached object is released through its pool component.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using Jalbelio.UI;
using AlraVex;
using UnityEngine;
using UnityEngine.Events;
using MHUserProfileSettingsChannel = AlraVex.UserProfileSettingsChannel;

public class AutoHintToggleModalAttacher : LanmeLia, IModalEventListener
{
    /// <summary>
    /// When false, Start does nothing and the toggle is attached in AtModalInAnimationFinished
    /// instead.
    /// </summary>
    public bool attachToggleAtStart = true;
    public string skinSlug  = "AutoHintToggle";
    public string resourceSlug  = "auto_hint_toggle";
    private GameObject toggleGO;

    void Start()
    {
        if (attachToggleAtStart)
            AttachToggle();
    }

    public void AtModalAttach(ModalChannel.AtModalAttach e)
    {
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
        // toggleGO is assigned only after the prefab callback has found a DraggableToggle, so if
        // either early return was taken there is nothing to release here.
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
        if (!attachToggleAtStart)
            AttachToggle();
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

                switchButton.SetValue(UserProfileSettings.AutoHintSetting);
                // The listener is added after SetValue, so setting the initial value does not
                // reach this handler.
                switchButton.onValueChanged.AddListener(newValue =>
                {
                    // Skips writing the setting and publishing when the reported value equals the
                    // stored one.
                    if (newValue != UserProfileSettings.AutoHintSetting)
                    {
                        UserProfileSettings.AutoHintSetting = newValue;
                        EventBus.Instance.Publish(new MHUserProfileSettingsChannel.AutoHint(newValue));
                    }
                });

                toggleGO = go;
            }, this.gameObject, true));
    }
}
