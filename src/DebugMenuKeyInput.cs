/*
 * Listens on the main dashboard's input bus and calls ToggleDebug when the ToggleDebug action is
 * released or PlayPause is long-clicked. A coroutine started in Start looks the bus up one frame
 * later, and OnDestroy removes every listener this object registered on it.
 */
using UnityEngine;
using System.Collections;
using Jalbelio;
using Jalbelio.Dashboard;
using Jalbelio.Events;
using Jalbelio.MHInput;
using Jalbelio.Base;
using static Jalbelio.MHInput.MainPlayerInputChannel;
using Button = Jalbelio.MHInput.MainPlayerInputChannel.Button;

public class DebugMenuKeyInput : LanmeLia
{
    private IEventBus inputBus;

    private const string dashboardId = "mainDashboard";

    // Use this for initialization
    void Start()
    {
        base.Start();
        StartCoroutine(AfterOneFrame());
    }

    private IEnumerator AfterOneFrame()
    {
        yield return true; //have to wait one frame for the Game Instance to be cleared in debug mode
        // If the dashboard registry is null, inputBus stays null and no listeners are added.
        if (EventSystemDashboard.instancesByTag != null)
        {
            inputBus = EventSystemDashboard.instancesByTag[dashboardId].GetInputBus();
        }
      
        if (inputBus != null)
        {
            inputBus.AddListener<Button>(this, AtButton);
            inputBus.AddListener<Cancel>(this, AtCancel);
        }
    }

    protected void AtButton(Button e)
    {
        // Both checks run for every Button event, and other actions or states fall through without
        // effect.
        if (e.actionName == "ToggleDebug" && e.buttonState == ButtonState.OnRelease)
        {
            ToggleDebug();
        }

        if (e.actionName == "PlayPause" && e.buttonState == ButtonState.OnLongClick)
        {
            ToggleDebug();
        }
    }

    protected void AtCancel(Cancel e)
    {
    }

    private void ToggleDebug()
    {
        this.Log("DebugMenuKeyInput", "Toggle debug");
    }

    void OnDestroy()
    {
        if (inputBus != null)
        {
            inputBus.RemoveAllListeners((object)this);

        }
    }
}
