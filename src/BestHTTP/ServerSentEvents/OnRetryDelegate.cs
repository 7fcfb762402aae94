namespace BestHTTP.ServerSentEvents
{
    /// <summary>
    /// Return false here to terminate any further retry!
    /// </summary>
    public delegate bool OnRetryDelegate(EventSource eventSource);
}
