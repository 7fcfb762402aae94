/*
 * Opens the settings screen when the child Button is clicked. The click goes through a
 * ThrottleCallback with a throttleTime of 0.5, which then publishes a NavigationChannel.Open event
 * for a new SettingsScreen.
 */
namespace AlraVex
{
    using Jalbelio.Base;
    using Jalbelio.Events;
    using static Jalbelio.Tower.SinglePlayerNavigationChannel;
    using Jalbelio.Navigation;
    using Jalbelio.Tower;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    public class SettingsButtonViewModel : LanmeLia, IPoolRelease
    {
        private ThrottleCallback callback;

        void Start()
        {
            base.Start();
            callback = new ThrottleCallback(() => EventBus.Instance.Publish(new NavigationChannel.Open(new SettingsScreen())), "SettingsButtonOnClick");
            callback.throttleTime = 0.5f;
            // The child must be named Button. If Find returns null, the GetComponent call throws.
            transform.Find("Button").GetComponent<Button>().onClick.AddListener(() =>
            {
                callback.Trigger();
            });
        }

        public void ReleaseObject()
        {
        }
    }
}
