namespace BestHTTP
{
    /// <summary>
    /// Signature of the callback function when the plugin can report streaming-based downloading progress state.
    /// If you want to track the complete download progress state use the RequestProgress event!
    /// </summary>
    public delegate void OnDownloadProgressDelegate(HTTPRequest originalRequest, long downloaded, long downloadLength);
}
