// Stand-in for the AppLovin Unity plug-in (global class AppLovin). An ad service is not rebuilt:
// the interstitial preloads on the next frame with no content and shows nothing. As the plug-in
// does, it reports its events by sending "onAppLovinEventReceived" with the event name
// (LOADEDINTER, DISPLAYEDINTER, HIDDENINTER) to the game object named by SetUnityAdListener.
using UnityEngine;
using UnityEngine.StandIn;

public static class AppLovin
{
    private static string listenerName;
    private static bool preloaded;

    static AppLovin()
    {
        Engine.ResetHooks += () => { listenerName = null; preloaded = false; };
    }

    public static void InitializeSdk()
    {
        Debug.Log("[AppLovin stand-in] SDK initialized");
    }

    public static void SetUnityAdListener(string gameObjectName)
    {
        listenerName = gameObjectName;
    }

    public static void PreloadInterstitial(string placement = null)
    {
        ServiceCallbacks.NextFrame(() =>
        {
            preloaded = true;
            Send("LOADEDINTER");
        });
    }

    public static bool HasPreloadedInterstitial(string placement = null)
    {
        return preloaded;
    }

    /// <summary>The empty interstitial is displayed, then hidden on the next frame.</summary>
    public static void ShowInterstitial(string placement = null)
    {
        if (!preloaded) return;
        preloaded = false;
        ServiceCallbacks.NextFrame(() =>
        {
            Send("DISPLAYEDINTER");
            ServiceCallbacks.NextFrame(() => Send("HIDDENINTER"));
        });
    }

    private static void Send(string appLovinEvent)
    {
        GameObject listener = listenerName == null ? null : GameObject.Find(listenerName);
        if (listener != null)
        {
            listener.SendMessage("onAppLovinEventReceived", appLovinEvent, SendMessageOptions.DontRequireReceiver);
        }
    }
}
