/*
 * Defines the persistent connection event types as classes nested in one GameEvent subclass, with
 * each nested class deriving from the outer one. Listeners subscribe to a specific nested type.
 * The data events carry their payload as public fields set by constructors. In the manager shown,
 * Connect and Reconnect trigger a delayed status answer, which is published as
 * OnConnectRequestFinished, and lost connectivity is published as OnDisconnected.
 */
using Jalbelio.Events;

namespace Jalbelio.Framework.PersistentConnection
{
    public class PersistentConnectionChannel : GameEvent
    {
        public class Connect : PersistentConnectionChannel
        {}

        public class Disconnect : PersistentConnectionChannel
        {}

        public class Reconnect : PersistentConnectionChannel
        {}

        public class OnConnectRequestFinished : PersistentConnectionChannel
        {
            /// <summary>
            /// Defaults to false through the constructor; the device manager never sets it.
            /// </summary>
            public bool serversDown;
            public bool connected;

            /// <summary>
            /// Argument order is connected first, then serversDown, while the fields are declared
            /// the other way round.
            /// </summary>
            public OnConnectRequestFinished(bool connected, bool serversDown = false)
            {
                this.connected = connected;
                this.serversDown = serversDown;
            }
        }

        public class OnDisconnected : PersistentConnectionChannel
        {}

        public class SendWWWRequestEvent : PersistentConnectionChannel
        {
            public string eventName;

            public SendWWWRequestEvent(string eventName)
            {
                this.eventName = eventName;
            }
        }

        public class LostConnectionModalAction : PersistentConnectionChannel
        {
            public bool popupOpened;
            public bool serversDown;

            /// <summary>
            /// popupOpened and serversDown are two independent flags, so a closed popup can still
            /// report servers down.
            /// </summary>
            public LostConnectionModalAction(bool popupOpened, bool serversDown)
            {
                this.popupOpened = popupOpened;
                this.serversDown = serversDown;
            }
        }

        public class NativeBackButtonPressedAction : PersistentConnectionChannel
        {}

        public class ReceivedServerTimeStamp : PersistentConnectionChannel
        {
            /// <summary>
            /// The timestamp is held in an int, so any value beyond int range would need to be
            /// converted before it is stored here.
            /// </summary>
            public int serverTimestamp;

            public ReceivedServerTimeStamp(int serverTimestamp)
            {
                this.serverTimestamp = serverTimestamp;
            }
        }

        public class TimestampOffsetRecalculated : PersistentConnectionChannel
        {}

        //Connection Manager
        public class BeforeJoinRoom : PersistentConnectionChannel
        {}

        public class JoinRoom : PersistentConnectionChannel
        {}

        public class OnJoinedRoom : PersistentConnectionChannel
        {}

        public class KickedFromRoom : PersistentConnectionChannel
        {}

        public class OnShowLostConnectionPopup : PersistentConnectionChannel
        {}

        public class OnCloseLostConnectionPopup : PersistentConnectionChannel
        {}
    }
}
