/*
 * Chooses and creates the persistent connection manager at app start, based on configurable module
 * properties. The manager_type setting selects either a new device manager or the shared socket
 * singleton; any other value throws. When unique_active_session is true, a
 * UniqueActiveSessionManager is also created. Both objects are kept in private fields. The
 * remaining properties only declare configuration keys and their defaults.
 */
using UnityEngine;

using Jalbelio.Framework.Modules;
using Jalbelio.UniqueActiveSession;


namespace Jalbelio.Framework.PersistentConnection
{
    public class PersistentConnectionMHModule : MHModule
    {
        /// <summary>
        /// Each property pairs a configuration key with a default value. The default "socket"
        /// selects the singleton branch in AtStartApp.
        /// </summary>
        public MHModuleProperty manager_type                    = new MHModuleProperty("manager_type", "socket");
        public MHModuleProperty socketMaxReconnectionAttempts   = new MHModuleProperty("socket_max_reconnection_attempts", 5);
        public MHModuleProperty socketAutoConnect               = new MHModuleProperty("socket_auto_connect", false);
        public MHModuleProperty socketReconnection              = new MHModuleProperty("socket_reconnection", true);
        public MHModuleProperty socketReconnectionDelay         = new MHModuleProperty("socket_reconnection_delay", 1000);
        public MHModuleProperty socketReconnectionDelayMax      = new MHModuleProperty("socket_reconnection_delay_max", 5000);
        public MHModuleProperty socketTimeout                   = new MHModuleProperty("socket_timeout", 10000);
        public MHModuleProperty socketEventMaxResponseTime      = new MHModuleProperty("socket_event_max_response_time", 5.0f);
        public MHModuleProperty socketSplashScreenReconnectResponseTime = new MHModuleProperty("socket_splash_screen_reconnect_response_time", 2.0f);
        public MHModuleProperty uniqueActiveSession             = new MHModuleProperty("unique_active_session", true);
        public MHModuleProperty socketConnectionBaseURL         = new MHModuleProperty("socket_base_url", "https://mp-1.multiplayer.example/where");
        public MHModuleProperty socketIoURL                     = new MHModuleProperty("socket_io_url", "mp-1.multiplayer.example");
        public MHModuleProperty popupEnabled                    = new MHModuleProperty("popup_enabled", true);
        public MHModuleProperty appendProjectCodeToRoomId       = new MHModuleProperty("appendProjectCodeToRoomId", false);
        private IPersistentConnectionManager connManager;
        private UniqueActiveSessionManager uniqueSessionManager;

        public override void AtStartApp()
        {
            // "device" builds a fresh instance on every AtStartApp call, while "socket" reuses
            // PersistentConnectionManager.Instance. Any other string throws a UnityException, so a
            // typo in the config stops this module's startup.
            switch (manager_type.AsString)
            {
                case "device":
                    connManager = new DevicePersistentConnectionManager();
                    break;
                case "socket":
                    connManager = PersistentConnectionManager.Instance;
                    break;
                default:
                    throw new UnityException("Unknown persistent connection manager type!");
            }
            // When the flag is false, uniqueSessionManager stays null.
            if (uniqueActiveSession.AsBool)
            {
                //init active session manager
                uniqueSessionManager = new UniqueActiveSessionManager();
                uniqueSessionManager.ToString();
            }
            connManager.ToString();
        }
    }
}
