/*
 * Contract for a persistent connection that connects, is told when it connects and disconnects,
 * and reports a Disconnected or Connected status.
 */
namespace Jalbelio.Framework.PersistentConnection
{
    public interface IPersistentConnectionManager
    {
        PersistentConnectionStatus GetCurrentStatus();
        void Connect ();
        void OnConnected ();
        void OnDisconnected ();
    }

    public enum PersistentConnectionStatus
    {
        Disconnected,
        Connected
    }
}
