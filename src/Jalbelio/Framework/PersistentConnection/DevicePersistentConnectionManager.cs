/*
 * Reports the device's network reachability as a persistent connection status. The constructor
 * reads the current network type, starts a looping one-second poll, subscribes Connect and
 * Reconnect to a delayed status answer, and publishes itself as the provider. The poll turns
 * transitions between no_internet and a connected type into OnConnected or OnDisconnected. Those
 * calls cancel any pending delayed answer and publish the matching channel event. currentStatus is
 * shared by the poller, the delayed answer, GetCurrentStatus and ForceSetCurrentStatus.
 */
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;
using static Jalbelio.Framework.PersistentConnection.PersistentConnectionChannel;

namespace Jalbelio.Framework.PersistentConnection
{
    /// <summary>
    /// Automatically checks if the device has internet access or not
    /// </summary>
    public class DevicePersistentConnectionManager : BelriLin, IPersistentConnectionManager
    {
        /// <summary>
        /// Length in seconds of one poll loop, so the network type is checked once per this
        /// interval.
        /// </summary>
        private const float pollInterval = 1.0f;

        /// <summary>
        /// Pending delayed reply to a Connect request; null once OnConnected or OnDisconnected has
        /// cancelled it.
        /// </summary>
        private Sequence connectFakeDelay;
        private Tween pollDeviceStatusTimer;
        private DeviceUtils.NetworkConnectionType currentStatus;

        public DevicePersistentConnectionManager()
        {
            // The status is read before polling starts, so the first poll compares against a real
            // value instead of the enum default.
            CheckInitialStatus();
            PollDeviceStatus();
            AddListeners();

            EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<IPersistentConnectionManager>(this));
        }

        public PersistentConnectionStatus GetCurrentStatus()
        {
            // Any type other than no_internet counts as Connected.
            return currentStatus == DeviceUtils.NetworkConnectionType.no_internet ?
                PersistentConnectionStatus.Disconnected :
                PersistentConnectionStatus.Connected;
        }

        private void AddListeners()
        {
            EventBus.Instance.AddListener<Connect>(this, e => Connect());
            EventBus.Instance.AddListener<Reconnect>(this, e => Connect());
        }

        public void Connect()
        {
            // The reply is sent after two seconds and uses currentStatus as it is at that moment,
            // not as it was when Connect was called.
            connectFakeDelay = DOTween.Sequence();
            connectFakeDelay.AppendInterval(2.0f);
            connectFakeDelay.AppendCallback(()=>
            {
                EventBus.Instance.Publish(new OnConnectRequestFinished(IsConnected(currentStatus)));
            });
            connectFakeDelay.Play();
        }

        public void OnConnected()
        {
            if (connectFakeDelay != null)
            {
                // Killing the pending reply stops a second, possibly stale,
                // OnConnectRequestFinished from following this one.
                connectFakeDelay.Kill();
                connectFakeDelay = null;
            }
            
            EventBus.Instance.Publish(new OnConnectRequestFinished(true));
        }

        public void OnDisconnected()
        {
            if (connectFakeDelay != null)
            {
                connectFakeDelay.Kill();
                connectFakeDelay = null;
            }
            
            EventBus.Instance.Publish(new OnDisconnected());
        }

        private void CheckInitialStatus()
        {
            currentStatus = DeviceUtils.GetNetworkConnectionType();
        }

        private void PollDeviceStatus()
        {
            // The local iterator is only a dummy target; the tween animates it from 0 to 1 over
            // pollInterval and loops forever because of SetLoops(-1). OnStepComplete therefore
            // fires once per interval to run the check.
            int iterator = 0;

            // Killing any earlier timer keeps repeated Enable calls from leaving two pollers
            // running.
            if (pollDeviceStatusTimer != null)
                pollDeviceStatusTimer.Kill();

            pollDeviceStatusTimer = DOTween.To(
                    ()=>iterator,
                    (_)=>iterator=_,
                    1,
                    pollInterval)
                .SetEase(Ease.Linear)
                .SetLoops(-1)
                .OnStepComplete(() =>
                {
                    // Poll for network status update
                    DeviceUtils.NetworkConnectionType newStatus = DeviceUtils.GetNetworkConnectionType();
                    if (newStatus != currentStatus)
                    {
                        DeviceUtils.NetworkConnectionType oldStatus = currentStatus;
                        currentStatus = newStatus;

                        switch (currentStatus)
                        {
                            case DeviceUtils.NetworkConnectionType.no_internet:
                                // For example, wifi to no_internet fires OnDisconnected. A change
                                // from wifi to mobile_internet goes to the case below, where the
                                // old type is not no_internet, so it only updates currentStatus.
                                if (IsConnected(oldStatus))
                                    OnDisconnected();
                                break;

                            case DeviceUtils.NetworkConnectionType.mobile_internet:
                            case DeviceUtils.NetworkConnectionType.wifi:
                                if (oldStatus == DeviceUtils.NetworkConnectionType.no_internet)
                                    OnConnected();
                                break;

                            default:
                                // Any enum value not handled above throws inside the tween
                                // callback, after currentStatus has already been overwritten.
                                throw new UnityException("Unknwon NetworkConnectionType recevied!");
                        }
                    }
                })
                .SetAutoKill(false);
        }

        private bool IsConnected(DeviceUtils.NetworkConnectionType status)
        {
            return status == DeviceUtils.NetworkConnectionType.wifi ||
                   status == DeviceUtils.NetworkConnectionType.mobile_internet;
        }

        public void Disable()
        {
            // Stops polling; currentStatus then stays frozen at its last value until Enable is
            // called.
            if (pollDeviceStatusTimer != null)
                pollDeviceStatusTimer.Kill();
        }

        public void Enable()
        {
            // Starts a fresh poll, but the first comparison only happens after one full interval.
            PollDeviceStatus();
        }

        /// <summary>
        /// Only for debug purpose
        /// </summary>
        public void ForceSetCurrentStatus(PersistentConnectionStatus status)
        {
            // In non-debug builds the forced status is ignored.
            if (!Debug.isDebugBuild)
                return;

            // The forced value is not announced here; callers must raise OnConnected or
            // OnDisconnected themselves. Any other status value leaves currentStatus unchanged.
            if (status == PersistentConnectionStatus.Connected)
            {
                currentStatus = DeviceUtils.NetworkConnectionType.wifi;
            }
            else if (status == PersistentConnectionStatus.Disconnected)
            {
                currentStatus = DeviceUtils.NetworkConnectionType.no_internet;
            }
        }
    }
}
