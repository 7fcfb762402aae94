/*
 * Adds debug menu entries for testing toasts once the toast manager exists. It waits for the
 * manager's provider-request event, then publishes four debug functions. When run, each function
 * publishes AddSimpleToast or AddToast events, which the manager queues like any other toast.
 */
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;

using UnityEngine.Events;
using UnityEngine;

namespace Jalbelio.ToastNotifications
{
public class DebugToastNotifications : LanmeLia
{
    ToastNotificationsManager toastManager;
    void Start()
    {
        base.Start();

        // The manager publishes this event only after its module is found enabled and started, so
        // these entries never appear when toasts are switched off.
        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<ToastNotificationsManager>>(this, (e) =>
        {
            AddDebug();
        });
    }

    void AddDebug()
    {
        // The manager turns a simple toast into a BaseToastNotification with no close button,
        // which hides itself after 7 seconds.
        EventBus.Instance.Publish(new DebugChannel.AddDebugFunction() { name = "Toasts/Test toast", function = new UnityAction(() =>
        {
            EventBus.Instance.Publish(new ToastNotificationsChannel.AddSimpleToast("Test", BaseToastNotification.Priority.LeaderboardReset, true, 7f));
		}) });

		EventBus.Instance.Publish(new DebugChannel.AddDebugFunction() { name = "Toasts/Test toast with close", function = new UnityAction(() =>
		{
            EventBus.Instance.Publish(new ToastNotificationsChannel.AddToast(new BaseToastNotification() { priority = BaseToastNotification.Priority.LeaderboardReset, message = "This is a test with close button. If you don't see it...OH BOY!", autoHide = true, hasCloseButton = true, timeOnScreen = 7f }));
		}) });

		EventBus.Instance.Publish(new DebugChannel.AddDebugFunction() { name = "Toasts/Test 10 toasts", function = new UnityAction(() =>
		{
            // All ten share one priority and the default internal priority, so they queue in
            // publish order and show one after another. With the view's default 0.5 s slides, each
            // takes about 8 seconds.
            for (int i = 0; i < 10; i++)
            {
                EventBus.Instance.Publish(new ToastNotificationsChannel.AddSimpleToast("Test toast without close button: " + i, BaseToastNotification.Priority.LeaderboardReset, true, 7f));
            }
		}) });

        EventBus.Instance.Publish(new DebugChannel.AddDebugFunction()
        {
            name = "Toasts/Test reward toasts",
            function = new UnityAction(() =>
            {
                // EventEnded (2) is lower than LeaderboardReset (3), so this toast is shown before
                // the two reward toasts.
                EventBus.Instance.Publish(new ToastNotificationsChannel.AddToast(new BaseToastNotification() { priority = BaseToastNotification.Priority.EventEnded, message = "Test event ended", autoHide = true, hasCloseButton = false, timeOnScreen = 10f }));
                // The manager saves reward toasts while they are queued. autoHide is false, so
                // each one stays on screen until its close button is pressed.
                EventBus.Instance.Publish(new ToastNotificationsChannel.AddToast(new RewardToastNotification()
                {
                    priority = BaseToastNotification.Priority.LeaderboardReset,
                    message = "Test leaderboard reset, magic reward = 5",
                    autoHide = false,
                    hasCloseButton = true,
                    timeOnScreen = 10f,
                    showCallback = (GameObject toast) => {
                        // Runs at the start of the show sequence, before the slide-in. If this
                        // toast is saved and reloaded, deserialization replaces this callback with
                        // the generic reward grant.
                        EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic>(5, CurrencyUpdateSource.LeaderboardReward));
                    },
                    rewardAmount = 5,
                    rewardName = CurrencyName.Magic,
                    rewardSource = CurrencyUpdateSource.LeaderboardReward
                }));
                EventBus.Instance.Publish(new ToastNotificationsChannel.AddToast(new RewardToastNotification()
                {
                    priority = BaseToastNotification.Priority.LeaderboardReset,
                    message = "Test ldb reset, magic reward = 10",
                    autoHide = false,
                    hasCloseButton = true,
                    timeOnScreen = 10f,
                    showCallback = (GameObject toast) => {
                        EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic>(10, CurrencyUpdateSource.LeaderboardReward));
                    },
                    rewardAmount = 10,
                    rewardName = CurrencyName.Magic,
                    rewardSource = CurrencyUpdateSource.LeaderboardReward
                }));
            })
        });
    }
}
}
