using System;

namespace BestHTTP
{
    /// <summary>
    /// This event is called before a redirection call.
    /// </summary>
    public delegate bool OnBeforeRedirectionDelegate(HTTPRequest originalRequest, HTTPResponse response, Uri redirectUri);
}
