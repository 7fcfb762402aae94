/*
 * Registers debug-menu actions for user settings through DebugChannel events. Start subscribes to
 * FacebookManager and UserManager provider events, and AddDebug runs inside the UserManager
 * handler, so every action is registered each time that event is delivered. The AI-level actions
 * set a level, publish an AiLevelPropertyUpdate and request an immediate CIL sync. The other
 * actions change the paying status, work the Facebook session or toggle time-source preferences.
 * The CIL group is registered only when the CIL module is enabled.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Navigation;
using Jalbelio.PlayerStats.DaysPlayed;
using Jalbelio.CIL;
using System;
using static Jalbelio.Tower.TowerNavigationChannel;
using DRADAFEN;

namespace AlraVex
{
    public class DebugUserManager : LanmeLia
    {
        /// <summary>
        /// Stays null until its provider event arrives; the Facebook actions check for that.
        /// </summary>
        private FacebookManager facebookManager;
        /// <summary>
        /// Assigned just before AddDebug runs. The closures read the field when they are invoked,
        /// not when they are registered.
        /// </summary>
        private UserManager userManager;

        public DebugUserManager()
        {
        }
        void Start()
        {
            base.Start();
            eventBus.AddListener<StickyChannel.ProviderRequestAsync<FacebookManager>>(this, (e) =>
            {
                facebookManager = e.instance;
            });
            eventBus.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(this, (e) =>
            {
                userManager = e.instance;
                AddDebug();
            });
        }

        private void AddDebug()
        {
            eventBus.Publish<DebugChannel.AddDebugFunction>(new DebugChannel.AddDebugFunction { name = "UserManager/Reset ai level (default)", function = () =>
            {
                // Each AI-level action follows the same order: set the level, publish the property
                // update, then request a sync.
                int defaultLevel = userManager.userPlayer.aiHelper.GetDefaultLevel();
                userManager.userPlayer.SetLevel(defaultLevel, true);
                EventBus.Instance.Publish(new PlayerPropertiesChannel.AiLevelPropertyUpdate(defaultLevel));
                EventBus.Instance.Publish(new CilEventChannel.SyncCILNow());
            } });

            eventBus.Publish<DebugChannel.AddDebugFunction>(new DebugChannel.AddDebugFunction { name = "UserManager/Reset ai level (min)", function = () =>
            {
                // The minimum and maximum levels come from AutoOpponentMHModule settings, read at
                // the moment the action runs.
                int minLevel = LanmeLia.GetMHModule<AutoOpponentMHModule>().min_level.AsInt;
                userManager.userPlayer.SetLevel(minLevel, true);
                EventBus.Instance.Publish(new PlayerPropertiesChannel.AiLevelPropertyUpdate(minLevel));
                EventBus.Instance.Publish(new CilEventChannel.SyncCILNow());
            } });

            eventBus.Publish<DebugChannel.AddDebugFunction>(new DebugChannel.AddDebugFunction { name = "UserManager/Reset ai level (max)", function = () =>
            {
                int maxLevel = LanmeLia.GetMHModule<AutoOpponentMHModule>().max_level.AsInt;
                userManager.userPlayer.SetLevel(maxLevel, true);
                EventBus.Instance.Publish(new PlayerPropertiesChannel.AiLevelPropertyUpdate(maxLevel));
                EventBus.Instance.Publish(new CilEventChannel.SyncCILNow());
            } });

            eventBus.Publish<DebugChannel.AddDebugFunctionWithParam>(new DebugChannel.AddDebugFunctionWithParam { name = "UserManager/Reset ai level (custom)", functionWithParam = (value) =>
            {
                // Int32.Parse throws FormatException on non-numeric input. The value -1 means no
                // change: "12" sets level 12, while "-1" does nothing.
                int i = Int32.Parse(value);
                if (i!=-1) 
                {
                    userManager.userPlayer.SetLevel(i, true);
                    EventBus.Instance.Publish(new PlayerPropertiesChannel.AiLevelPropertyUpdate(i));
                    EventBus.Instance.Publish(new CilEventChannel.SyncCILNow());
                }
            } });

            eventBus.Publish<DebugChannel.AddDebugFunction>(new DebugChannel.AddDebugFunction { name = "UserManager/Set paying status nonPayer", function = () =>
            {
                // Each paying-status action only assigns the property and publishes nothing
                // itself.
                userManager.UserPayingStatus = PayingStatus.nonPayer;
            } });
            eventBus.Publish<DebugChannel.AddDebugFunction>(new DebugChannel.AddDebugFunction { name = "UserManager/Set paying status regular", function = () =>
            {
                userManager.UserPayingStatus = PayingStatus.regular;
            } });
            eventBus.Publish<DebugChannel.AddDebugFunction>(new DebugChannel.AddDebugFunction { name = "UserManager/Set paying status dolphin", function = () =>
            {
                userManager.UserPayingStatus = PayingStatus.dolphin;
            } });
            eventBus.Publish<DebugChannel.AddDebugFunction>(new DebugChannel.AddDebugFunction { name = "UserManager/Set paying status whale", function = () =>
            {
                userManager.UserPayingStatus = PayingStatus.whale;
            } });

            eventBus.Publish<DebugChannel.AddDebugFunction>(new DebugChannel.AddDebugFunction { name = "UserManager/FB Session Expired Popup", function = () =>
            {
                // Opens the Facebook session-expired screen as a modal, without any real session
                // expiry.
                EventBus.Instance.Publish(new NavigationChannel.Open(new FacebookSessionExpiredScreen(Manager.ScreenType.Modal), true));
            } });

            eventBus.Publish<DebugChannel.AddDebugFunction>(new DebugChannel.AddDebugFunction { name = "UserManager/FB refresh Token", function = () =>
            {
                // The null check covers the case where the Facebook provider event has not arrived
                // yet.
                if (facebookManager!=null)
                {
                    facebookManager.RefreshUserAccessToken();
                }
            } });

            eventBus.Publish<DebugChannel.AddDebugFunction>(new DebugChannel.AddDebugFunction { name = "UserManager/FB local LoggedIn", function = () =>
            {
                if (facebookManager!=null)
                {
                    // Writes only the locally stored login flag, true here and false in the next
                    // action.
                    facebookManager.SaveUserFBLoginStatusOnStorage(true);
                }
            } });
            eventBus.Publish<DebugChannel.AddDebugFunction>(new DebugChannel.AddDebugFunction { name = "UserManager/FB local LoggedOut", function = () =>
            {
                if (facebookManager!=null)
                {
                    facebookManager.SaveUserFBLoginStatusOnStorage(false);
                }
            } });

            CILManager cilManagerDebug = null;
            // The whole CIL group is registered only when the module exists and its enabled flag
            // is true.
            if (GetMHModule<CILMHModule>() != null && GetMHModule<CILMHModule>().enabled.AsBool == true)
            {
                eventBus.AddListener<StickyChannel.ProviderRequestAsync<CILManager>>(this, (e) =>
                {
                    cilManagerDebug = e.instance;
                });
                eventBus.Publish<DebugChannel.AddDebugFunction>(new DebugChannel.AddDebugFunction { name = "UserManager/CIL/CIL sync now", function = () =>
                {
                    EventBus.Instance.Publish(new CilEventChannel.SyncCILNow());
                } });

                eventBus.Publish<DebugChannel.AddDebugFunction>(new DebugChannel.AddDebugFunction
                {
                    name = "UserManager/DaysPlayed/Use local time",
                    function = () =>
                    {
                        // The static flag affects the running session; the preference keeps the
                        // choice for later launches.
                        PlayerDaysPlayedCIL.useLocalTimeInsteadOfServerTime = true;
                        MHPlayerPrefs.SetPref("debug_daysPlayed_UseLocalTimePPKey", true);
                    }
                });

                eventBus.Publish<DebugChannel.AddDebugFunction>(new DebugChannel.AddDebugFunction
                {
                    name = "UserManager/DaysPlayed/Use server time",
                    function = () =>
                    {
                        PlayerDaysPlayedCIL.useLocalTimeInsteadOfServerTime = false;
                        MHPlayerPrefs.SetPref("debug_daysPlayed_UseLocalTimePPKey", false);
                    }
                });

                eventBus.Publish<DebugChannel.AddDebugFunction>(new DebugChannel.AddDebugFunction
                {
                    name = "UserManager/MagicBalance/Use local time",
                    function = () =>
                    {
                        // Besides setting the preference, this resets the "mb_asap" custom data
                        // field to "0".
                        MHPlayerPrefs.SetPref("magic_balance_at_start_app_local_time", true);
                        EventBus.Instance.Publish(new CilEventChannel.CustomDataUpdated("mb_asap", "0", true));
                    }
                });
                eventBus.Publish<DebugChannel.AddDebugFunction>(new DebugChannel.AddDebugFunction
                {
                    name = "UserManager/MagicBalance/Use server time",
                    function = () =>
                    {
                        // Unlike the local-time action, this only clears the preference and leaves
                        // custom data untouched.
                        MHPlayerPrefs.SetPref("magic_balance_at_start_app_local_time", false);
                    }
                });
            }

            eventBus.Publish<DebugChannel.AddDebugFunction>(new DebugChannel.AddDebugFunction
            {
                name = "UserManager/Clear ALL local data",
                function = () =>
                {
                    // Wipes every stored preference and then quits; Unity ignores Application.Quit
                    // in the editor.
                    MHPlayerPrefs.ClearAll();
                    Application.Quit();
                }
            });
        }
    }
}
