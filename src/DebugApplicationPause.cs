/*
 * Registers two debug menu entries that publish ApplicationPaused and ApplicationResumed directly
 * on the event bus. This lets pause and resume listeners be exercised without backgrounding the
 * app.
 */
using Jalbelio.Base;
using static Jalbelio.Events.DebugChannel;
using UnityEngine;
using UnityEngine.SceneManagement;
using Jalbelio.Events;

public class DebugApplicationPause : LanmeLia 
{
    void Start()
    {
        base.Start();
        AddDebugMethods();
    }

    private void AddDebugMethods()
    {
        // Both conditions are required, so a debug build running on a device registers nothing.
        if (Debug.isDebugBuild && Application.isEditor)
        {
            eventBus.Publish(new AddDebugFunction()
            {
                name = "App pause/Force Pause",
                function = new UnityEngine.Events.UnityAction(() => {
                    eventBus.Publish(new ApplicationChannel.ApplicationPaused());
                  })
            });

            eventBus.Publish(new AddDebugFunction()
            {
                name = "App pause/Force Resume",
                function = new UnityEngine.Events.UnityAction(() => {
                    eventBus.Publish(new ApplicationChannel.ApplicationResumed(10));    // simulate user has been for 10 seconds away from app
                })
            });
        }
    }
}
