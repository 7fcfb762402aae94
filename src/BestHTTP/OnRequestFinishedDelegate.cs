namespace BestHTTP
{
    /// <summary>
    /// The delegate signature of the request's callback function.
    /// </summary>
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);
}
