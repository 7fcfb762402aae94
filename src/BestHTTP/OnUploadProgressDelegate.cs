namespace BestHTTP
{
    /// <summary>
    /// Signature of the callback to report upload progress state.
    /// </summary>
    public delegate void OnUploadProgressDelegate(HTTPRequest originalRequest, long uploaded, long uploadLength);
}
