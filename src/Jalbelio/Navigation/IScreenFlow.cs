using System.Collections.Generic;
using Jalbelio.Events;

namespace Jalbelio.Navigation
{
    /// <summary>
    /// A game's screens: Setup publishes one StickyChannel.RegisterNode per screen name, and
    /// GetScreens maps each meta screen name to the screens it expands into, in order.
    /// </summary>
    public interface IScreenFlow
    {
        void Setup(Manager nav, IEventBus bus);

        Dictionary<string, MHScreen[]> GetScreens();
    }
}
