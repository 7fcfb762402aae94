/*
 * Modal shown as the nag screen. It fills in the localized title and wires the update button to
 * the store URL. It allows closing only once the NaggingManager reports the close button is still
 * permitted. Each delivery of the manager through the event bus counts one view. Closing goes
 * through FinishModal, which drops all listeners before finishing the view model.
 */
using UnityEngine;
using System.Collections.Generic;
using Jalbelio.Base;
using UnityEngine.UI;
using Jalbelio.Modals;
using Jalbelio.Events;
using AlraVex;

public class NaggingScreenModal : LanmeLia, IModalEventListener
{
    private ModalViewModel myModalView;
    bool debugEnabled = true;

	protected bool canClose = false;

    public void AtModalAttach(ModalChannel.AtModalAttach e)
    {
        Logger.Warn("NaggingScreenModal attached");
        myModalView = e.modalViewModel;

        UpdateGUI();
        // Subscribed after myModalView is set, because the handler calls ShowCloseButton on it.
        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<NaggingManager>>(this, AtNaggingManager);

        Button updateButton = this.transform.Find("Button").GetComponent<Button>();
        updateButton.onClick.AddListener(delegate() {
            var openUrl = ConfigManager.ConfigStore.GetFullStoreUrl();
            if(debugEnabled)
                Logger.Info("NaggingScreenModal - open url : " + openUrl);
            Application.OpenURL( openUrl);
        });
    }

    void AtNaggingManager(StickyChannel.ProviderRequestAsync<NaggingManager> ev)
    {

        ev.instance.IncreaseNaggingScreenViewCount();
        // Once the view count passes the allowed sessions, no close button appears and canClose
        // stays false, leaving the store button as the only action.
        if (ev.instance.shouldShowNaggingScreenCloseButtton)
        {
            myModalView.ShowCloseButton();
            canClose = true;
        }
    }

    void UpdateGUI()
    {
        string naggingTitle = "NEW_VERSION_AVAILABLE";

        string nagStr;
        var dict = new Dictionary<string, string>();
        dict.Add("application_name", ConfigManager.ConfigMain.App_name);
        nagStr = Language.Get(naggingTitle, dict);
        if(enabledLogging)
        {
            Logger.Info ("NaggingScreen title is " + nagStr);        
        }

        this.gameObject.transform.Find("Text").GetComponent<Text>().text = nagStr;
    }

    public void AtModalShow(ModalChannel.AtModalShow e)
    {
    }

    public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
    {
    }

    public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
    {
        // Clicks are ignored before the manager has enabled closing, and after a hide or exit has
        // reset the flag.
        if (!canClose) {
            return;
        }
        FinishModal();
    }

    public void AtModalHide(ModalChannel.AtModalHide e)
    {
        canClose = false;
    }

    public void AtModalDetach(ModalChannel.AtModalDetach e)
    {
    }

    void FinishModal()
    {
        // Listeners are removed first, so the manager event no longer reaches this modal after it
        // finishes.
        EventBus.Instance.RemoveAllListeners(this);
        myModalView.Finish();
    }

    public void AtModalEnter(ModalChannel.AtModalEnter e)
    {
    }

    public void AtModalExit(ModalChannel.AtModalExit e)
    {
        canClose = false;
    }

    public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
    {
    }

    public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
    {
    }

}
