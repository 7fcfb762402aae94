using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;

/// <summary>
/// Scene object that turns the engine's OnApplicationPause into the app's pause events: on the way
/// out ApplicationPaused then AfterApplicationPaused, on return ApplicationResumed with the whole
/// seconds spent in the background.
/// </summary>
public class ApplicationPauseManager : LanmeLia
{
    private int timeAppWentToBg;

    private bool pauseWasSet;

    public void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            pauseWasSet = true;

            // The engine's real time, which keeps running while the app is in the background.
            timeAppWentToBg = (int)Time.realtimeSinceStartup;

            EventBus.Instance.Publish(new ApplicationChannel.ApplicationPaused());
            EventBus.Instance.Publish(new ApplicationChannel.AfterApplicationPaused());
        }
        else
        {
            // Ignores a resume with no matching pause, such as the very first resume at launch.
            if (pauseWasSet == false)
            {
                return;
            }

            pauseWasSet = false;

            EventBus.Instance.Publish(new ApplicationChannel.ApplicationResumed((int)Time.realtimeSinceStartup - timeAppWentToBg));
        }
    }
}
