using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.DebugChannel;
using UnityEngine;

public class DebugMenuRefresher : LanmeLia
{
    public DebugMenuRefresher()
    {
    }

    /// <summary>
    /// Publishing here makes DebugMenuFunctionality mark itself dirty and rebuild when the menu
    /// becomes visible.
    /// </summary>
    void OnEnable()
    {
        // send a message to refresh the debug menu
        EventBus.Instance.Publish(new EnabledMenu());
    }

    void OnDisable()
    {
        EventBus.Instance.Publish(new DisabledMenu());
    }
}
