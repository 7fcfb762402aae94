using UnityEngine;

[DisallowMultipleComponent]
public class GoogleAnalyticsFather : MonoBehaviour
{
    /// <summary>
    /// The object is deactivated while both components are added and the settings are loaded, then
    /// reactivated so they start with the settings already applied.
    /// </summary>
    private void Start()
    {
        gameObject.SetActive(false);
        gameObject.AddComponent<GoogleAnalyticsTracker>();
        // ATTENTION!
        // Always keep the following two lines in the same order because they need access to each other!
        ConfigManager.LoadGoogleAnalyticsSettingsForCurrentProject(gameObject.AddComponent<GoogleAnalyticsV4>());
        gameObject.SetActive(true);
    }
}
