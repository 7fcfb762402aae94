using Jalbelio.Utils;

namespace Jalbelio.Events
{
    // Events

    public class GameEvent
    {
    }

}
