/*
 * Shows a debug modal whose buttons are rebuilt from a name-to-action map received over the event
 * bus. On attach, the modal view model is stored in myModalView. On show, the close button is
 * turned on and a GetAllFunctions request is published, with AtAllFunctions as its callback.
 * AtAllFunctions stores the map and calls UpdateButtons, which destroys every Button under the
 * "Container" child. It then creates a "Close Me" button plus one button per map entry, each of
 * which calls Finish on the modal. Detaching removes all of this object's listeners from the
 * shared bus.
 */
using UnityEngine;
using System.Collections.Generic;
using Jalbelio.Modals;
using Jalbelio.Events;
using Jalbelio.TelvoZo;
using Jalbelio.Base;
using UnityEngine.UI;
using UnityEngine.Events;

public class DebugModalVM : LanmeLia, IModalEventListener
{
    /// <summary>
    /// Set in AtModalAttach; UpdateButtons and AtModalClickClose call Finish on it, so attach must
    /// come before either.
    /// </summary>
    protected ModalViewModel myModalView;
    protected Transform container;
    /// <summary>
    /// Replaced whole by AtAllFunctions; its keys become the button labels in dictionary
    /// enumeration order.
    /// </summary>
    protected Dictionary<string, UnityAction> _debugFunctions = new Dictionary<string, UnityAction>();

    void Start()
    {
        base.Start();
    }

    protected void UpdateButtons()
    {
        Log("DebugModalVM", "Update buttons found " + _debugFunctions.Keys.Count);
        // Found by child name on first use and cached for later rebuilds.
        if (container == null)
        {
            container = transform.Find("Container");
        }
        // Passing true includes inactive buttons. Listeners are cleared at once because Destroy
        // only takes effect later in the frame, so the old objects linger briefly.
        var allButtons = container.GetComponentsInChildren<Button>(true);
        foreach (var button in allButtons)
        {
            button.onClick.RemoveAllListeners();
            Destroy(button.gameObject);
        }

        // Added before the loop, so it is the first of the new children under the container.
        AttachButton("Close Me", () => myModalView.Finish());
        foreach (var functionName in _debugFunctions.Keys)
        {
            // Read into a local on each pass so each lambda captures its own action.
            UnityAction functionToCall = _debugFunctions[functionName];
            // Finish is requested before the debug action runs.
            UnityAction callbackWithHide = () =>
            {
                myModalView.Finish();
                functionToCall();
            };
            AttachButton(functionName, callbackWithHide);
        }
    }

    void AttachButton(string text, UnityAction callback)
    {
        // Each button is a new instance of the "DebugModal"/"Button" prefab; the first Button and
        // Text found in it get the callback and the label.
        GameObject buttonPrefab = ResourceLoader.LoadPrefab("DebugModal", "Button");
        GameObject buttonInstance = Instantiate(buttonPrefab);
        buttonInstance.GetComponentInChildren<Button>().onClick.AddListener(callback);
        buttonInstance.GetComponentInChildren<Text>().text = text;
        buttonInstance.transform.SetParent(container);
        // Runs after SetParent so the local transform is reset relative to the container.
        GameObjectHelper.ResetLocalPositionScaleRotation(buttonInstance);
    }

    #region IModalEventListener implementation
    public void AtModalShow(Jalbelio.Events.ModalChannel.AtModalShow e)
    {
        Log("DebugModal", "AtModalShow");
        myModalView.ShowCloseButton();
        // The reply comes through AtAllFunctions, which replaces the map and rebuilds the buttons.
        EventBus.Instance.Publish(new DebugChannel.GetAllFunctions(AtAllFunctions));
    }

    public void AtAllFunctions(Dictionary<string, UnityAction> list)
    {
        _debugFunctions = list;
        UpdateButtons();
    }

    public void AtModalClickOverlay(Jalbelio.Events.ModalChannel.AtModalClickOverlay e)
    {

    }

    public void AtModalClickClose(Jalbelio.Events.ModalChannel.AtModalTouchClose e)
    {
        myModalView.Finish();
    }

    public void AtModalHide(Jalbelio.Events.ModalChannel.AtModalHide e)
    {

    }

    public void AtModalAttach(Jalbelio.Events.ModalChannel.AtModalAttach e)
    {
        myModalView = e.modalViewModel;
    }

    public void AtModalDetach(Jalbelio.Events.ModalChannel.AtModalDetach e)
    {
        EventBus.Instance.RemoveAllListeners(this);
    }

    public void AtModalEnter(Jalbelio.Events.ModalChannel.AtModalEnter e)
    {

    }

    public void AtModalExit(Jalbelio.Events.ModalChannel.AtModalExit e)
    {

    }

    public void AtModalInAnimationFinished(Jalbelio.Events.ModalChannel.AtModalInAnimationFinished e)
    {

    }

    public void AtModalOutAnimationFinished(Jalbelio.Events.ModalChannel.AtModalOutAnimationFinished e)
    {

    }
    #endregion

}
