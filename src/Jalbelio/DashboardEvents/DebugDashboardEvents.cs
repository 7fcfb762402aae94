/*
 * Adds debug-menu entries for dashboard events, in debug builds only. Once the
 * DashboardEventsManager provider answers, AddDebug publishes one AddDebugFunction message per
 * entry. The entries print event lists, mark events complete, request a server update, schedule
 * sample notifications, fire sample toasts and reward completions, bump session counts, open the
 * event popup, and inspect the speed climber and cross-promo managers. Every entry reads the
 * manager captured from the provider, so none exists before it arrives.
 */
using Jalbelio.Base;
using Jalbelio.DashboardEvents;
using Jalbelio.DashboardEvents.Testing;
using Jalbelio.Events;
using static Jalbelio.Events.DebugChannel;
using Jalbelio.Navigation;
using Jalbelio.Notifications;
using Jalbelio.Timers;
using Jalbelio.ToastNotifications;
using AlraVex;
using static AlraVex.DrabeLia;

namespace Jalbelio.DashboardEvents
{
    public class DebugDashboardEvents : LanmeLia
    {
        /// <summary>
        /// Set only by the provider callback; all menu functions read it when run.
        /// </summary>
        private DashboardEventsManager dashboardEventsManager;

        private void Start()
        {
            // Returning early here also skips base.Start, so in non-debug builds the base setup
            // never runs for this component.
            if (!UnityEngine.Debug.isDebugBuild)
            {
                return;
            }

            base.Start();

            // The menu is built inside the callback so that the manager is set before any entry
            // can be used.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<DashboardEventsManager>>(this, (ev) =>
            {
                this.dashboardEventsManager = ev.instance;
                AddDebug();

            });
        }

        protected void AddDebug()
        {
            // Entry names use slash-separated paths under Dashboard Events; each function runs
            // when that entry is chosen.
            eventBus.Publish(new AddDebugFunction()
            {
                name = "Dashboard Events/Print All",
                function = () =>
                {
                    UnityEngine.Debug.Log("ALL DASHBOARD EVENTS: ");
                    foreach (DashboardEvent ev in dashboardEventsManager.GetAllDashboardEvents())
                    {
                        UnityEngine.Debug.Log(ev.ToString());
                    }
                }
            });

            eventBus.Publish(new AddDebugFunction()
            {
                name = "Dashboard Events/Print Valid Events",
                function = () =>
                {
                    UnityEngine.Debug.Log("ALL VALID DASHBOARD EVENTS: ");
                    foreach (DashboardEvent ev in dashboardEventsManager.GetValidDashboardEvents())
                    {
                        UnityEngine.Debug.Log(ev.ToString());
                    }
                }
            });

            // Only valid events that have a completion goal are marked, each with
            // SetEventComplete(ev, true, true).
            eventBus.Publish(new AddDebugFunction()
            {
                name = "Dashboard Events/Mark Events Complete",
                function = () =>
                {
                    UnityEngine.Debug.Log("Set valid dashboard events as complete: ");
                    foreach (DashboardEvent ev in dashboardEventsManager.GetValidDashboardEvents())
                    {
                        if (ev.hasEventCompleted)
                        {
                            dashboardEventsManager.SetEventComplete(ev, true, true);
                        }
                    }
                }
            });

            eventBus.Publish(new AddDebugFunction()
            {
                name = "Dashboard Events/Print Active Event",
                function = () =>
                {
                    DashboardEvent activeEvent = dashboardEventsManager.GetActiveEvent();
                    UnityEngine.Debug.Log("ACTIVE DASHBOARD EVENT: " + (activeEvent == null ? "NULL" : activeEvent.ToString()));
                }
            });



            eventBus.Publish(new AddDebugFunction()
            {
                name = "Dashboard Events/*UPDATE FROM SERVER",
                function = () =>
                {
                    // Publishes an update request with the flag set to true; it does not touch
                    // notifications directly.
                    EventBus.Instance.Publish(new DashboardEventsChannel.UpdateEventsDataFromServer(true));
                }
            });

            // The notification entries schedule directly with fixed ids from NotificationsIDs,
            // skipping login-time matching and the module check. The 90 is the same fire delay in
            // seconds that SetNotification passes.
            eventBus.Publish(new AddDebugFunction()
            {
                name = "Dashboard Events/Notifications/Mighty Multiplier Start",
                function = () =>
                {
                    NotificationsProviderManager.Instance.ScheduleLocalNotification((int)NotificationsIDs.EVENT_START_MIGHY_MULTIPLIER,
                        ConfigManager.ConfigMain.App_name,
                        DashboardEventsNotificationsManager.GetNotificationText("mighty_multiplier", true),
                        90);
                }
            });

            eventBus.Publish(new AddDebugFunction()
            {
                name = "Dashboard Events/Notifications/Mighty Multiplier End",
                function = () =>
                {
                    NotificationsProviderManager.Instance.ScheduleLocalNotification((int)NotificationsIDs.EVENT_END_MIGHY_MULTIPLIER,
                        ConfigManager.ConfigMain.App_name,
                        DashboardEventsNotificationsManager.GetNotificationText("mighty_multiplier", false),
                        90);
                }
            });

            eventBus.Publish(new AddDebugFunction()
            {
                name = "Dashboard Events/Notifications/Special Sale Start",
                function = () =>
                {
                    NotificationsProviderManager.Instance.ScheduleLocalNotification((int)NotificationsIDs.EVENT_START_SPECIAL_SALE,
                        ConfigManager.ConfigMain.App_name,
                        DashboardEventsNotificationsManager.GetNotificationText("special_sale", true),
                        90);
                }
            });

            eventBus.Publish(new AddDebugFunction()
            {
                name = "Dashboard Events/Notifications/Special Sale End",
                function = () =>
                {
                    NotificationsProviderManager.Instance.ScheduleLocalNotification((int)NotificationsIDs.EVENT_END_SPECIAL_SALE,
                        ConfigManager.ConfigMain.App_name,
                        DashboardEventsNotificationsManager.GetNotificationText("special_sale", false),
                        90);
                }
            });


            eventBus.Publish(new AddDebugFunction()
            {
                name = "Dashboard Events/Toasts/Magic almighty end",
                function = () =>
                {
                    // Built like the ended-event toast in AtEventStatusChanged, but shown for 7
                    // and without the gameStarted check.
                    EventBus.Instance.Publish(
                        new ToastNotificationsChannel.AddToast(
                            new BaseToastNotification()
                            {
                                priority = BaseToastNotification.Priority.EventEnded,
                                message = DashboardEventsNotificationsManager.GetToastNotificationText("magic_almighty", false),
                                autoHide = true,
                                hasCloseButton = true,
                                timeOnScreen = 7
                            }));
                }
            });

            eventBus.Publish(new AddDebugFunction()
            {
                name = "Dashboard Events/Toasts/MultiBoost reward",
                function = () =>
                {
                    // Publishes a leaderboard reset with fixed sample arguments and the
                    // "multiplier" type.
                    EventBus.Instance.Publish(new LeaderboardChannel.LeaderboardReset(false, 1000, 100, 1, 3, "multiplier"));
                }
            });

            eventBus.Publish(new AddDebugFunction()
            {
                name = "Dashboard Events/Session Count +1",
                function = () =>
                {
                    // Raising the active event's session count feeds the session-cap checks that
                    // can drop its end notification.
                    DashboardEvent ev = dashboardEventsManager.GetActiveEvent();
                    ev.IncreaseSessionCount();
                }
            });

            eventBus.Publish(new AddDebugFunction()
            {
                name = "Dashboard Events/Open Event Popup",
                function = () =>
                {
                    UnityEngine.Debug.Log("Open magic almighty active popup");
                    // Opens the event popup as a modal screen with "debug" as the source.
                    EventBus.Instance.Publish(new NavigationChannel.Open(new DashboardEventPopupScreen(Manager.ScreenType.Modal), "debug", null));
                }
            });

            eventBus.Publish(new AddDebugFunction()
            {
                name = "Dashboard Events/Babylon reward",
                function = () =>
                {
                    // The final true marks the completion as coming from debug options, so the
                    // notifications manager uses a reward of 3 and shows a reward toast if the
                    // mock event has reward notifications.
                    EventBus.Instance.Publish(new DashboardEventsChannel.EventCompletedByUser(DashboardEventsMockupServerData.BabylonTowerEvent(), dashboardEventsManager, true));
                }
            });

            eventBus.Publish(new AddDebugFunction()
            {
                name = "Dashboard Events/Win Streak reward",
                function = () =>
                {
                    EventBus.Instance.Publish(new DashboardEventsChannel.EventCompletedByUser(DashboardEventsMockupServerData.WinStreakEvent(), dashboardEventsManager, true));
                }
            });

            eventBus.Publish(new AddDebugFunction()
            {
                name = "Dashboard Events/Speed Climber Info",
                function = () =>
                {
                    // The manager is looked up by bundle name; the explicit cast throws
                    // InvalidCastException if a different manager type is registered under it.
                    IDashboardEventInternalManager internalManager = dashboardEventsManager.GetEventInternalManager("speed_climber");

                    if (internalManager != null)
                    {
                        SpeedClimberDashboardEventManager speedClimberManager = (SpeedClimberDashboardEventManager)internalManager;
                        SmarterCountdown customTimer = speedClimberManager.GetCustomTimer();

                        if (customTimer != null)
                        {
                            // Logs the countdown's remaining time in seconds and the current and
                            // required win progress.
                            UnityEngine.Debug.Log("SPEED CLIMBER time left: " + customTimer.GetCurrentTime() + " (sec) and " + speedClimberManager.GetCurrentProgress() + "/" + speedClimberManager.GetRequiredProgress() + " (wins)");
                        }
                        else
                        {
                            UnityEngine.Debug.LogError("No SPEED CLIMBER counter!");
                        }
                    }
                    else
                    {
                        UnityEngine.Debug.LogError("No SPEED CLIMBER event manager!");
                    }
                }
            });

            eventBus.Publish(new AddDebugFunction()
            {
                name = "Dashboard Events/Xpromo progress +5",
                function = () =>
                {
                    // Resolves the cross-promo manager for the active event and advances its
                    // progress by 5 through DebugDoPoogress.
                    CrossPromoDashboardEventManagerBase ev = dashboardEventsManager.GetCrossPromoDashboardEventManager(dashboardEventsManager.GetActiveEvent());
                    ev.DebugDoPoogress(5);
                }
            });
        }
    }
}
