namespace BestHTTP
{
    /// <summary>
    /// This event is called just before sending out the headers.
    /// </summary>
    public delegate void OnBeforeHeaderSendDelegate(HTTPRequest req);
}
