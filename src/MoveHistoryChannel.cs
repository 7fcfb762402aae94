/*
 * Event types that MoveHistoryDealer publishes on the global bus when a replay of the history
 * starts, finishes or fails.
 */
using RenriTo;
using Jalbelio.Events;

public class MoveHistoryChannel : GameEvent
{
    public string channelName = "MoveHistoryChannel";
    
    public class MoveFromHistoryStarted : MoveHistoryChannel
    {
    }

    public class MoveFromHistoryFinished : MoveHistoryChannel
    {
    }

    public class MoveFromHistoryFailed : MoveHistoryChannel
    {
    }
}
