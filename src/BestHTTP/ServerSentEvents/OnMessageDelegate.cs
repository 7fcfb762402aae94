namespace BestHTTP.ServerSentEvents
{
    /// <summary>
    /// Called for unnamed events, without an event field.
    /// </summary>
    public delegate void OnMessageDelegate(EventSource eventSource, Message message);
}
