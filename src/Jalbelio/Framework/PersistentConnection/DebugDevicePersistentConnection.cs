/*
 * Adds debug-menu entries for whichever persistent connection manager is running, as long as the
 * module is present and enabled. Start finds the manager by subscribing to its provider event. It
 * then publishes a set of named debug functions chosen by the manager's concrete type: test-event
 * and modal controls for PersistentConnectionManager, and polling and fake-status controls for
 * DevicePersistentConnectionManager.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;

namespace Jalbelio.Framework.PersistentConnection
{
    /// <summary>
    /// Used for DEBUG purpose
    /// </summary>
    public class DebugDevicePersistentConnection : LanmeLia
    {
        private PersistentConnectionMHModule module;
        private IPersistentConnectionManager connectionManager;

        private void Start()
        {
            module = GetMHModule<PersistentConnectionMHModule>();

            // A missing module or a module whose enabled flag is false means no listener is
            // registered and no debug entries are published.
            if (module == null || !module.enabled.AsBool)
                return;

            // The check below only finds a manager if this callback has already run during
            // AddListener; otherwise connectionManager is still null and Start adds nothing.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<IPersistentConnectionManager>>(this, e => { connectionManager = e.instance; });

            if (connectionManager != null)
            {
                if (connectionManager is DevicePersistentConnectionManager)
                {
                    AddDebugForDevicePersistentConnectionManager();
                }
                else
                {
                    // Any manager that is not the device variant is cast to
                    // PersistentConnectionManager in the method called here, and that cast throws
                    // for any other implementation.
                    AddDebugForPersistentConnectionManager();
                }
            }
        }

        private void AddDebugForPersistentConnectionManager()
        {
            var manager = (PersistentConnectionManager)connectionManager;

            EventBus.Instance.Publish(new DebugChannel.AddDebugFunction()
            {
                name = "PersistentConnection/Send TEST event",
                function = () => manager.TestSocketConnectionEvent("Debug Menu")
            });

            EventBus.Instance.Publish(new DebugChannel.AddDebugFunction()
            {
                name = "PersistentConnection/Show Modal No Connection",
                function = () => manager.ShowLostConnectionModal(false)
            });

            EventBus.Instance.Publish(new DebugChannel.AddDebugFunction()
            {
                name = "PersistentConnection/Show Modal Maintenance",
                function = () => manager.ShowLostConnectionModal(true)
            });

            EventBus.Instance.Publish(new DebugChannel.AddDebugFunction()
            {
                name = "PersistentConnection/Hide Modal",
                function = () => manager.HideLostConnectionModal()
            });
        }

        private void AddDebugForDevicePersistentConnectionManager()
        {
            var deviceManager = (DevicePersistentConnectionManager)connectionManager;

            EventBus.Instance.Publish(new DebugChannel.AddDebugFunction()
            {
                name = "PersistentConnection/Disable auto-check",
                function = () => deviceManager.Disable()
            });

            EventBus.Instance.Publish(new DebugChannel.AddDebugFunction()
            {
                name = "PersistentConnection/Enable auto-check",
                function = () => deviceManager.Enable()
            });

            EventBus.Instance.Publish(new DebugChannel.AddDebugFunction()
            {
                name = "PersistentConnection/Fake Connect",
                function = () =>
                {
                    // ForceSetCurrentStatus does nothing outside debug builds, so there only the
                    // OnConnected event fires.
                    deviceManager.ForceSetCurrentStatus(PersistentConnectionStatus.Connected);
                    // With auto-check still enabled, the next poll compares the real network type
                    // to the forced one. For example, forcing Disconnected while on wifi is
                    // followed within one interval by a real OnConnected, so disabling auto-check
                    // first keeps the faked state.
                    connectionManager.OnConnected();
                }
            });

            EventBus.Instance.Publish(new DebugChannel.AddDebugFunction()
            {
                name = "PersistentConnection/Fake Disconnect",
                function = () =>
                {
                    // The same order applies here: set the status first, then raise the event, so
                    // the poller's stored value matches what listeners are told.
                    deviceManager.ForceSetCurrentStatus(PersistentConnectionStatus.Disconnected);
                    connectionManager.OnDisconnected();
                }
            });
        }
    }
}
