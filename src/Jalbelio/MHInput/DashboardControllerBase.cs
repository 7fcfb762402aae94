/*
 * Base component for remote-control input. A subclass implements Process to read the device and
 * calls the protected helpers. Each helper wraps its arguments in one MainPlayerInputChannel event
 * and publishes it on this component's own bus. The bus is built on the first read of
 * DashboardBus, so every publisher and listener of one component shares the same instance.
 */
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Jalbelio.MHInput
{
    /// <summary>
    /// Base of the remote-control input: a subclass reads the device in Process and reports what
    /// it found through these methods, which publish MainPlayerInputChannel events on
    /// DashboardBus.
    /// </summary>
    public abstract class DashboardControllerBase : MonoBehaviour
    {
        /// <summary>
        /// Null until DashboardBus is first read, and only that getter assigns it.
        /// </summary>
        private IEventBus dashboardBus;

        public IEventBus DashboardBus
        {
            get
            {
                if (dashboardBus == null)
                {
                    // Built on first use and labelled with the GameObject's name, so a controller
                    // on an object named Remote gets the debug name "Dashboard(Remote)".
                    dashboardBus = EventBus.BusFactory();
                    dashboardBus.SetNameForDebug("Dashboard(" + name + ")");
                }
                return dashboardBus;
            }
        }

        protected abstract void Process();

        protected virtual bool ShouldActivate()
        {
            return true;
        }

        protected void Move(MoveDirection direction)
        {
            DashboardBus.Publish(new MainPlayerInputChannel.Move(direction));
        }

        protected void Swipe(MoveDirection direction)
        {
            DashboardBus.Publish(new MainPlayerInputChannel.Swipe(direction));
        }

        protected void Drag(Vector2 delta, Vector2 normalizedDelta)
        {
            DashboardBus.Publish(new MainPlayerInputChannel.Drag(delta, normalizedDelta));
        }

        /// <summary>
        /// Submit and ButtonEvent carry the same fields but publish different event types, so a
        /// listener picks one by the type it subscribes to.
        /// </summary>
        protected void Submit(ButtonState buttonState, string actionName)
        {
            DashboardBus.Publish(new MainPlayerInputChannel.Submit(buttonState, actionName));
        }

        protected void Cancel()
        {
            DashboardBus.Publish(new MainPlayerInputChannel.Cancel());
        }

        protected void ButtonEvent(ButtonState buttonState, string actionName)
        {
            DashboardBus.Publish(new MainPlayerInputChannel.Button(buttonState, actionName));
        }
    }
}
