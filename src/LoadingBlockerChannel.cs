using Jalbelio.Events;
using DG.Tweening;

/// <summary>
/// Bus events that ask the loading blocker to show or hide.
/// </summary>
public class LoadingBlockerChannel : GameEvent
{
    public class ShowLoadingBlocker : LoadingBlockerChannel { }
    
    public class HideLoadingBlocker : LoadingBlockerChannel { }
}
