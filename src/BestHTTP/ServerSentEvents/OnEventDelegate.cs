namespace BestHTTP.ServerSentEvents
{
    /// <summary>
    /// Called for a registered event.
    /// </summary>
    public delegate void OnEventDelegate(EventSource eventSource, Message message);
}
