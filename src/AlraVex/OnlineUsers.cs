/*
 * Produces a made-up online player count that stays between configured bounds. OnlineUsersMHModule
 * holds the bounds, three starting hours and a jitter size. OnlineUsersManager reads these once in
 * Init, after Start has checked that the module is enabled and published the manager as a
 * provider. GetOnlineUsers draws a base count once per manager, biased by the local hour, and
 * caches it. Each call then adds a fresh random jitter and clamps the sum to the bounds.
 */
using System;
using Jalbelio.Framework.Modules;
using Jalbelio.Events;

[Serializable]
public class OnlineUsersMHModule : MHModule
{
    public MHModuleProperty min_users = new MHModuleProperty("min_users", 1300);
    public MHModuleProperty max_users = new MHModuleProperty("max_users", 2400);
    public MHModuleProperty interval_1_start_hour = new MHModuleProperty("interval_1", 0);
    public MHModuleProperty interval_2_start_hour = new MHModuleProperty("interval2", 9);
    public MHModuleProperty interval_3_start_hour = new MHModuleProperty("interval_3", 18);
    public MHModuleProperty round_modifer = new MHModuleProperty("round_modifier", 70);
}

namespace AlraVex
{
    using UnityEngine;
    using Logger = global::Logger;
    using Jalbelio.Base;
    public class OnlineUsersManager : LanmeLia
    {
        private bool onlineUsersManagerAlreadyInit;
        private int nightStart = -1;
        private int morningStart = -1;
        private int eveningStart = -1;
        private float roundModifier = -1;
        /// <summary>
        /// Cached base count; zero or less means it hasn't been drawn yet.
        /// </summary>
        private int numberOfUsersBasedOnLocalTime = -1;

        void Start()
        {
            base.Start();
            if(!GetMHModule<OnlineUsersMHModule>().enabled.AsBool)
            {
                // A disabled module hides the object and skips both the provider publish and Init.
                gameObject.SetActive(false);
                return;
            }
            Jalbelio.Events.EventBus.Instance.Publish<Jalbelio.Events.StickyChannel.ProviderRequestAsync<OnlineUsersManager>>(new Jalbelio.Events.StickyChannel.ProviderRequestAsync<OnlineUsersManager>(this));
            Init();
        }

        void OnDestroy()
        {
            onlineUsersManagerAlreadyInit = false;
            Jalbelio.Events.EventBus.Instance.RemoveAllListeners(this);
        }

        public void Init()
        {
            if(onlineUsersManagerAlreadyInit)
            {
                return;
            }

            roundModifier = GetMHModule<OnlineUsersMHModule>().round_modifer.AsInt;
            nightStart = GetMHModule<OnlineUsersMHModule>().interval_1_start_hour.AsInt;
            morningStart = GetMHModule<OnlineUsersMHModule>().interval_2_start_hour.AsInt;
            eveningStart = GetMHModule<OnlineUsersMHModule>().interval_3_start_hour.AsInt;
            onlineUsersManagerAlreadyInit = true;
        }

        public int GetOnlineUsers()
        {
            var minOnlineUsers = GetMHModule<OnlineUsersMHModule>().min_users.AsInt;
            var maxOnlineUsers = GetMHModule<OnlineUsersMHModule>().max_users.AsInt;
            int countModifier = GetCountModifierPerRound();
            numberOfUsersBasedOnLocalTime = numberOfUsersBasedOnLocalTime <= 0 ? GetUsersBasedOnLocalTime(minOnlineUsers, maxOnlineUsers) : numberOfUsersBasedOnLocalTime;
            // Example: a base of 2380 plus a jitter of 50 is 2430, clamped to 2400 with the
            // default bounds.
            var currentOnlineUsers = Mathf.Max(minOnlineUsers, Mathf.Min(maxOnlineUsers, numberOfUsersBasedOnLocalTime + countModifier));
            return currentOnlineUsers;
        }

        private int GetUsersBasedOnLocalTime(int minOnlineUsers, int maxOnlineUsers)
        {
            Logger.Info("online users getting users based on local time from " + minOnlineUsers + " to " + maxOnlineUsers);
            // With the defaults 1300 and 2400, middleDay is 1850 and variation is 366.
            var middleDay = (minOnlineUsers + maxOnlineUsers) / 2;
            var variation = (maxOnlineUsers - minOnlineUsers) / 3;
            // Int Random.Range excludes the max; this draw stays only if no hour band below
            // matches.
            var onlineUsers = UnityEngine.Random.Range(minOnlineUsers, maxOnlineUsers);
            if(onlineUsers == 0)
            {
                Debug.LogError("currentOnlineUsers is 0 minOnlineUsers, maxOnlineUsers");
                return maxOnlineUsers;
            }

            var now = System.DateTime.Now;
            // Bands are checked in turn and a later match overrides. With the default hours 18, 0
            // and 9 they are disjoint: evening gives 1850 to 2399, night gives 1300 to 1849, and
            // daytime gives 1666 to 2033.
            if (now.Hour >= eveningStart)
            {
                onlineUsers = UnityEngine.Random.Range(middleDay, maxOnlineUsers);
            }

            if (now.Hour >= nightStart && now.Hour < morningStart)
            {
                onlineUsers = UnityEngine.Random.Range(minOnlineUsers, middleDay);
            }

            if (now.Hour >= morningStart && now.Hour < eveningStart)
            {
                onlineUsers = UnityEngine.Random.Range(minOnlineUsers + variation, maxOnlineUsers - variation);
            }

            if(onlineUsers == 0)
            {
                Debug.LogError("onlineUsers is 0 (time range)");
                return maxOnlineUsers;
            }
            return onlineUsers;
        }

        private int GetCountModifierPerRound()
        {
            // Float Random.Range includes both ends, and the cast truncates toward zero, so with a
            // modifier of 70 a draw of -12.7 becomes -12.
            return (int)UnityEngine.Random.Range(-roundModifier, roundModifier);
        }
    }
}
