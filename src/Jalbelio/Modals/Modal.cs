using Jalbelio.Events;

namespace Jalbelio.Modals
{
    /// <summary>
    /// The model of one open modal: its own event bus, and its status once it finished (no
    /// status while it is open).
    /// </summary>
    public class Modal
    {
        public enum Status
        {
            Finished
        }

        public IEventBus myBus = EventBus.BusFactory();

        public Status? CurrentStatus;
    }
}
