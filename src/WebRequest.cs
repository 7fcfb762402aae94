/*
 * Sends a dictionary of parameters to a URL over one of three transports and reports the outcome
 * through success and fail delegates and a completion event on the event bus. Execute writes
 * client identification fields into the caller's dictionary. InternalExecute then picks the
 * transport from Options.requestType: a coroutine around Unity's WWW, a BestHTTP request, or the
 * persistent connection, which falls back to BestHTTP when it is disabled. Each transport adds
 * client_timestamp, may replace the payload with an encrypted blob, and maps the HTTP status to
 * StatusCodes. Retries re-enter InternalExecute and share the instance counter retryAttempts,
 * which only Execute resets.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Framework.Modules;
using Jalbelio.Framework.PersistentConnection;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SimpleJSON;
using UnityEngine;
using Frankfort.Threading;

public class WebRequest : BelriLin
{
    public class Result
    {
        public string response;
        public string error;
        /// <summary>
        /// Coarse result: 200 and 201 give OK, 304 gives NOT_MODIFIED, and anything else gives
        /// ERROR, including an unread code of -1.
        /// </summary>
        public StatusCodes status;
        /// <summary>
        /// The numeric HTTP status, or -1 when none was read: the WWW path without a status header,
        /// or BestHTTP with no response.
        /// </summary>
        public int statusCode;

        /// <summary>
        /// Returns null for a null or empty body instead of parsing it, so callers must null-check
        /// before reading fields.
        /// </summary>
        public SimpleJSON.JSONNode GetResponseAsJSON()
        {
            if (!string.IsNullOrEmpty(response))
            {
                return SimpleJSON.JSON.Parse(response);
            }
            return null;
        }
    }

    /// <summary>
    /// Either delegate may be null and is then skipped. The WebRequestCallback object itself is
    /// dereferenced on every completion path, so it must not be null.
    /// </summary>
    public class WebRequestCallback
    {
        public OnSuccess onSuccess;
        public OnFail onFail;

        public WebRequestCallback(OnSuccess _success, OnFail _fail)
        {
            onSuccess = _success;
            onFail = _fail;
        }

        public delegate void OnSuccess(Result result);
        public delegate void OnFail(Result result);
    }

    public enum RequestType
    {
        UnityWebRequest,
        BestHTTP,
        WebSocket
    }

    /// <summary>
    /// Null Options are tolerated only on the WWW path, which then posts the fields in clear with
    /// no timeout and no retries.
    /// </summary>
    public class Options
    {
        /// <summary>
        /// A local timeout in milliseconds, enforced by polling only on the WWW path; zero or a
        /// negative value disables it. The persistent connection receives it as is, and the
        /// BestHTTP path ignores it.
        /// </summary>
        public int timeOut;
        public bool retryRequestOnFail;
        /// <summary>
        /// Counts retries, not attempts. retryAttempts starts at 1 and the check is retryAttempts
        /// &lt;= maxRetries, so the default of 1 allows one retry, two sends in all. A value of 0
        /// disables retrying even when retryRequestOnFail is set.
        /// </summary>
        public int maxRetries = 1;
        /// <summary>
        /// On by default, so a GET through BestHTTP must set this to false or it throws
        /// NotImplementedException.
        /// </summary>
        public bool encryptData = true;
        public bool addDefaultParams = true;
        public bool usePostMethod = true;
        /// <summary>
        /// Defaults to UnityWebRequest, the first member, which runs the WWW coroutine.
        /// </summary>
        public RequestType requestType;

        public Options()
        {
        }

        public Options(int timeOut)
        {
            this.timeOut = timeOut;
        }
    }

    public enum StatusCodes
    {
        OK,
        NOT_MODIFIED,
        ERROR
    }

    /// <summary>
    /// Fetched in the constructor, and fetched again in CanExecuteWebSocketRequests if it was null
    /// then.
    /// </summary>
    private WebRequestMHModule module;
    /// <summary>
    /// Player-prefs key that caches the last explicitly set web-socket flag, so the flag persists
    /// when the module later reports only its default.
    /// </summary>
    private const string webSocketEnabledPPKey = "webRequest_webSocket_enabled";
    /// <summary>
    /// Shared by every retry of the current request and reset to 1 by each Execute call. Retries go
    /// through InternalExecute, so they keep counting. Two requests in flight on one instance share
    /// this counter.
    /// </summary>
    private int retryAttempts = 1;

    public WebRequest()
    {
        module = GetMHModule<WebRequestMHModule>();
    }

    /// <summary>
    /// Changes the caller's dictionary: client fields are written into it before sending, and the
    /// transports later add client_timestamp.
    /// </summary>
    public void Execute(string url, Dictionary<string, string> paramList, WebRequestCallback callbacks,
        Options options)
    {
        retryAttempts = 1;
        if (options == null || options.addDefaultParams)
        {
            PutClientParams(paramList);
        }

        InternalExecute(url, paramList, callbacks, options);
    }

    /// <summary>
    /// Works like the other overload, but fakeParams are copied in after the client fields, so a
    /// fake value replaces a default one with the same key.
    /// </summary>
    public void Execute(string url, Dictionary<string, string> paramList, WebRequestCallback callbacks,
        Dictionary<string, string> fakeParams, Options options)
    {
        retryAttempts = 1;
        if (options == null || options.addDefaultParams)
        {
            PutClientParams(paramList);
        }

        foreach (var fakeKey in fakeParams.Keys)
        {
            paramList[fakeKey] = fakeParams[fakeKey];
        }

        InternalExecute(url, paramList, callbacks, options);
    }

    /// <summary>
    /// Decides whether WebSocket-type requests use the persistent connection; any false result
    /// sends them through BestHTTP instead.
    /// </summary>
    private bool CanExecuteWebSocketRequests()
    {
        if (Debug.isDebugBuild)
        {
            return false; // don't use websocket connections in debug!
        }

        var pcMHModule = GetMHModule<PersistentConnectionMHModule>();

        // The persistent connection module must exist and be enabled before the web-request module
        // is consulted.
        if (pcMHModule == null || (pcMHModule != null && !pcMHModule.enabled.AsBool))
        {
            return false;
        }
        if (module == null)
        {
            module = GetMHModule<WebRequestMHModule>();
        }
        if (module != null && module.enabled.AsBool)
        {
            // A value that differs from the default is written to player prefs and used, so a
            // later session that sees only the default still gets it from the cache below.
            if (!module.web_socket_requests_enabled.IsDefaultValue)
            {
                MHPlayerPrefs.SetPref(webSocketEnabledPPKey, module.web_socket_requests_enabled.AsBool);
                return module.web_socket_requests_enabled.AsBool;
            }

            if (MHPlayerPrefs.HasKey(webSocketEnabledPPKey))
            {
                var enabled = MHPlayerPrefs.GetPref(webSocketEnabledPPKey, false);
                return enabled;
            }

            // With no override and no cached value, the property's default decides.
            return module.web_socket_requests_enabled.AsBool;
        }
        // Reached when the web-request module is missing or disabled.
        return false;
    }

    private void InternalExecute(string url, Dictionary<string, string> paramList, WebRequestCallback callbacks,
        Options options)
    {
        // Null options still send, through the WWW coroutine, where null means POST, fields in
        // clear, no timeout and no retry.
        if (options == null)
        {
            Logger.Error("WebRequest options null for: " + url);
            mono.StartCoroutine(__execute(url, paramList, callbacks, options));
            return;
        }

        switch (options.requestType)
        {
            case RequestType.UnityWebRequest:
                mono.StartCoroutine(__execute(url, paramList, callbacks, options));
                break;
            case RequestType.BestHTTP:
                ExecuteBestHTTP(url, paramList, callbacks, options);
                break;
            // options is non-null from here on, which ExecuteWebSocket relies on when it reads
            // options.timeOut.
            case RequestType.WebSocket:
                if (CanExecuteWebSocketRequests())
                {
                    ExecuteWebSocket(url, paramList, callbacks, options);
                }
                else
                {
                    ExecuteBestHTTP(url, paramList, callbacks, options);
                }

                break;
            // Unknown types log an error and return without calling either delegate.
            default:
                Logger.Error("RequestType not implemented in WebRequest!");
                break;
        }
    }


    /// <summary>
    /// Coroutine for the WWW transport, started on mono. It builds a form, may enforce a local
    /// timeout by polling each frame, then parses the status line and hands off to a callback or a
    /// retry.
    /// </summary>
    private IEnumerator __execute(string url, Dictionary<string, string> paramList, WebRequestCallback callbacks,
        Options options)
    {
        var currentTimestamp = DateTimeUtil.GetUnixTimestamp();
        string currentTimestampString = currentTimestamp.ToString();
        // A retry finds the key already present and keeps the first timestamp, while
        // currentTimestampString is fresh on each attempt.
        if (!paramList.ContainsKey("client_timestamp"))
        {
            paramList.Add("client_timestamp", currentTimestampString);
        }

        WWWForm postData = new WWWForm();
        DateTime startRequestTime = DateTime.Now;
        if (options != null && options.encryptData)
        {
            try
            {
                // The passphrase is the last three characters of the timestamp string, so a string
                // ending in 456 gives 456. The full timestamp is sent alongside it as __mvht.
                string encryptedValue = WebRequestEncryption.OpenSSLEncrypt(paramList,
                    currentTimestampString.Substring(currentTimestampString.Length - 3));
                // An empty encrypted result leaves postData as an empty form, so no fields are
                // sent.
                if (!string.IsNullOrEmpty(encryptedValue))
                {
                    postData = new WWWForm();
                    postData.AddField("__mvhq", encryptedValue);
                    postData.AddField("__mvht", currentTimestampString);
                }
            }
            catch (Exception e)
            {
                // Any encryption error falls back to posting every parameter in clear.
                Logger.Error("Could not encode webrequest data! Using clear values! " + e.Message);
                postData = new WWWForm();
                foreach (var p in paramList)
                {
                    postData.AddField(p.Key, p.Value);
                }
            }
        }
        else
        {
            foreach (var p in paramList)
            {
                postData.AddField(p.Key, p.Value);
            }
        }

        WWW www = null;
        if (options == null || options.usePostMethod)
        {
            www = new WWW(url, postData);
        }
        else
        {
            // GET carries the parameters in the query string from BuildUrl and sends no form, so
            // encryption has no effect here.
            www = new WWW(BuildUrl(url, paramList));
        }

        if (options != null && options.timeOut > 0)
        {
            var requestStartTime = DateTime.Now;
            // Polls once per frame, and the check runs only between frames, so the actual cutoff
            // can exceed timeOut by up to one frame.
            while (!www.isDone)
            {
                if ((DateTime.Now - requestStartTime).TotalMilliseconds > options.timeOut)
                {
                    // On a timeout with retries left, a new request starts and this one is
                    // abandoned; neither delegate fires for this attempt.
                    if (options.retryRequestOnFail && retryAttempts <= options.maxRetries)
                    {
                        LogThreadSafe(url + " Failed retry " + retryAttempts + " of " + options.maxRetries);
                        retryAttempts++;
                        InternalExecute(url, paramList, callbacks, options);
                    }
                    else
                    {
                        SendRequestCompleteEvent(url, startRequestTime, WebRequestStatus.TimeOut);
                        if (callbacks.onFail != null)
                        {
                            // Reports 408 with a fixed body, so callers can tell a local timeout
                            // from a server response.
                            callbacks.onFail(new Result
                            {
                                response = "Local Time Out",
                                status = StatusCodes.ERROR,
                                statusCode = 408,
                                error = "Request time out after " + options.timeOut + "ms"
                            });
                        }
                    }

                    // Disposes the unfinished WWW on both branches before leaving the coroutine.
                    DisposeWWW(www);
                    yield break;
                }

                yield return true;
            }
        }

        // Waits until the download completes; after the timeout loop it is already done.
        yield return www;

        int code = -1;

        // With no headers, code stays -1 and the request counts as an error.
        if (www.responseHeaders.Count > 0)
        {
            string status = www.responseHeaders["STATUS"];
            // Reads the numeric code from the status line: HTTP/1.1 304 Not Modified gives 304.
            Regex r = new Regex(@"HTTP\/\d+\.\d+ (\d+)");
            GroupCollection matches = r.Match(status).Groups;
            if (matches.Count > 1)
            {
                code = int.Parse(matches[1].Value);
            }
        }

        StatusCodes responseStatus = StatusCodes.ERROR;
        if (code == 200 || code == 201)
        {
            responseStatus = StatusCodes.OK;
        }
        else if (code == 304)
        {
            responseStatus = StatusCodes.NOT_MODIFIED;
        }

        // NOT_MODIFIED is reported through onSuccess, not onFail.
        if (responseStatus == StatusCodes.OK || responseStatus == StatusCodes.NOT_MODIFIED)
        {
            SendRequestCompleteEvent(url, startRequestTime, WebRequestStatus.Success);
            if (callbacks.onSuccess != null)
            {
                callbacks.onSuccess(new Result {response = www.text, status = responseStatus, statusCode = code});
            }
        }
        else if (options != null && options.retryRequestOnFail && retryAttempts <= options.maxRetries)
        {
            LogThreadSafe(url + " Failed retry " + retryAttempts + " of " + options.maxRetries);
            retryAttempts++;
            InternalExecute(url, paramList, callbacks, options);
        }
        else
        {
            SendRequestCompleteEvent(url, startRequestTime, WebRequestStatus.Failed);
            if (callbacks.onFail != null)
            {
                callbacks.onFail(new Result
                    {response = www.text, status = responseStatus, statusCode = code, error = www.error});
            }
        }
    }

    /// <summary>
    /// Sends through BestHTTP. The response delegate defined here chooses between success, retry
    /// and failure when the request finishes.
    /// </summary>
    private void ExecuteBestHTTP(string url, Dictionary<string, string> paramList, WebRequestCallback callbacks,
        Options options)
    {
        var currentTimestamp = DateTimeUtil.GetUnixTimestamp();
        string currentTimestampString = currentTimestamp.ToString();
        // Unlike the other transports, this path adds client_timestamp only when default params
        // are enabled.
        if (options == null || options.addDefaultParams)
        {
            if (!paramList.ContainsKey("client_timestamp"))
            {
                paramList.Add("client_timestamp", currentTimestampString);
            }
        }

        DateTime startRequestTime = DateTime.Now;
        // Captures url, paramList, callbacks, options and startRequestTime, so a retry from inside
        // it resends the same, already modified dictionary.
        BestHTTP.OnRequestFinishedDelegate bestHttpResponseDelegate =
            (BestHTTP.HTTPRequest originalRequest, BestHTTP.HTTPResponse response) =>
            {
                StatusCodes responseStatus = StatusCodes.ERROR;
                if (response != null)
                {
                    if (response.StatusCode == 200 || response.StatusCode == 201)
                    {
                        responseStatus = StatusCodes.OK;
                    }
                    else if (response.StatusCode == 304)
                    {
                        responseStatus = StatusCodes.NOT_MODIFIED;
                    }
                }

                // The branch follows response.IsSuccess, while the status field comes from the
                // 200/201/304 mapping above; the two are computed independently.
                if (response != null && response.IsSuccess)
                {
                    SendRequestCompleteEvent(url, startRequestTime, WebRequestStatus.Success);
                    if (callbacks.onSuccess != null)
                    {
                        callbacks.onSuccess(new Result
                        {
                            response = response.DataAsText,
                            status = responseStatus, statusCode = response.StatusCode
                        });
                    }
                }
                else if (options != null && options.retryRequestOnFail && retryAttempts <= options.maxRetries)
                {
                    // A request in the Aborted state with retries left neither retries nor calls
                    // any delegate.
                    if (originalRequest.State != BestHTTP.HTTPRequestStates.Aborted)
                    {
                        LogThreadSafe(url + " Failed retry " + retryAttempts + " of " + options.maxRetries);
                        retryAttempts++;
                        InternalExecute(url, paramList, callbacks, options);
                    }
                }
                else
                {
                    SendRequestCompleteEvent(url, startRequestTime, WebRequestStatus.Failed);
                    if (callbacks.onFail != null)
                    {
                        // response is null when no response arrived, which gives a null body, a
                        // null error and statusCode -1.
                        callbacks.onFail(new Result
                        {
                            response = response == null ? null : response.DataAsText,
                            status = responseStatus, statusCode = response == null ? -1 : response.StatusCode,
                            error = response == null ? null : response.Message
                        });
                    }
                }
            };

        string newBaseUrl = url;
        BestHTTP.HTTPRequest request = null;
        BestHTTP.HTTPMethods requestType = BestHTTP.HTTPMethods.Get;
        if (options == null || options.usePostMethod)
        {
            requestType = BestHTTP.HTTPMethods.Post;
            request = new BestHTTP.HTTPRequest(new Uri(newBaseUrl), requestType, true, true,
                bestHttpResponseDelegate);
            // A null or empty dictionary sends the POST without a form.
            if (paramList != null && paramList.Count > 0)
            {
                BestHTTP.Forms.HTTPUrlEncodedForm form = new BestHTTP.Forms.HTTPUrlEncodedForm();
                if (options != null && options.encryptData)
                {
                    try
                    {
                        string encryptedValue = WebRequestEncryption.OpenSSLEncrypt(paramList,
                            currentTimestampString.Substring(currentTimestampString.Length - 3));
                        if (!string.IsNullOrEmpty(encryptedValue))
                        {
                            form.AddField("__mvhq", encryptedValue);
                            form.AddField("__mvht", currentTimestampString);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Error("Could not encode webrequest data! Using clear values! " + e.Message);
                        form = new BestHTTP.Forms.HTTPUrlEncodedForm();
                        foreach (var p in paramList)
                        {
                            form.AddField(p.Key, p.Value);
                        }
                    }
                }
                else
                {
                    foreach (var p in paramList)
                    {
                        form.AddField(p.Key, p.Value);
                    }
                }

                request.SetForm(form);
            }
        }
        else
        {
            if (options != null && options.encryptData)
            {
                // A GET throws before sending whenever encryptData is true, which is the default.
                throw new NotImplementedException("GET WebRequests does not support encryption!");
            }

            newBaseUrl = BuildUrl(url, paramList);
            request = new BestHTTP.HTTPRequest(new Uri(newBaseUrl), requestType, true, true,
                bestHttpResponseDelegate);
        }

        request.Send();
    }

    /// <summary>
    /// Joins key=value pairs with &amp; in dictionary enumeration order, without escaping. For
    /// example, base with {a:1, b:2} gives base?a=1&amp;b=2, and an empty dictionary returns base
    /// unchanged.
    /// </summary>
    private string BuildUrl(string baseUrl, Dictionary<string, string> paramList)
    {
        string builtUrl = baseUrl;
        if (paramList != null && paramList.Count > 0)
        {
            builtUrl += "?";
        }

        List<string> queryParams = new List<string>();
        foreach (var p in paramList)
        {
            queryParams.Add(p.Key + "=" + p.Value);
        }

        builtUrl += String.Join("&", queryParams.ToArray());
        return builtUrl;
    }

    /// <summary>
    /// Publishes WebRequestComplete on the main thread, dispatching through Loom when called from
    /// another thread. In that case the duration is measured when the dispatched action runs, so it
    /// includes the dispatch delay.
    /// </summary>
    private void SendRequestCompleteEvent(string url, DateTime startRequestTime, WebRequestStatus status)
    {
        if (Loom.CheckIfMainThread())
        {
            var endRequestTime = DateTime.Now;
            var requestDuration = endRequestTime - startRequestTime;
            EventBus.Instance.Publish<WebRequestChannel.WebRequestComplete>(new WebRequestChannel.WebRequestComplete(url,
                (int) requestDuration.TotalMilliseconds, status));
        }
        else
        {
            Loom.DispatchToMainThread(() =>
            {
                var endRequestTime = DateTime.Now;
                var requestDuration = endRequestTime - startRequestTime;
                EventBus.Instance.Publish<WebRequestChannel.WebRequestComplete>(new WebRequestChannel.
                    WebRequestComplete(url, (int) requestDuration.TotalMilliseconds, status));
            });
        }
    }

    /// <summary>
    /// Exceptions from Dispose are logged rather than rethrown, so the timeout branch still exits
    /// its coroutine.
    /// </summary>
    private void DisposeWWW(WWW www)
    {
        if (www == null)
        {
            return;
        }

        try
        {
            Logger.Info("WebRequest dispose started in background thread");
            www.Dispose();
            www = null;
            Logger.Info("WebRequest dispose finished");
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    private void PutClientParams(Dictionary<string, string> paramList)
    {
        // Indexer assignment overwrites any existing values for these keys.
        paramList["client_identifier"] = ConfigManager.ConfigMain.GetProjectAndPlatform();
        paramList["client_version"] = ConfigManager.ConfigVersion.GetFullVersion();
        paramList["client_session"] = MHSessionID.Get();
        paramList["client_device"] = MHDeviceID.deviceUniqueIdentifier;
        if (Debug.isDebugBuild)
        {
            paramList["debug"] = "DEBUG_PASS_PLACEHOLDER"; // debug pass
        }
    }

    /// <summary>
    /// Routes the log to the main thread through Loom when called from another thread.
    /// </summary>
    private void LogThreadSafe(string log)
    {
        if (Loom.CheckIfMainThread())
        {
            this.Log(log);
        }
        else
        {
            Loom.DispatchToMainThread(() => { this.Log(log); });
        }
    }

    /// <summary>
    /// Sends through PersistentConnectionManager, passing either the clear dictionary or a new
    /// two-entry dictionary holding the encrypted blob. It wraps the delegates so that failures can
    /// retry.
    /// </summary>
    private void ExecuteWebSocket(string url, Dictionary<string, string> paramList, WebRequestCallback callbacks,
        Options options)
    {
        var currentTimestamp = DateTimeUtil.GetUnixTimestamp();
        string currentTimestampString = currentTimestamp.ToString();
        DateTime startRequestTime = DateTime.Now;
        if (!paramList.ContainsKey("client_timestamp"))
        {
            paramList.Add("client_timestamp", currentTimestampString);
        }

        // p refers to paramList itself unless encryption succeeds, so in clear mode the manager
        // receives the caller's dictionary.
        var p = paramList;
        if (options != null && options.encryptData)
        {
            try
            {
                string encryptedValue = WebRequestEncryption.OpenSSLEncrypt(paramList,
                    currentTimestampString.Substring(currentTimestampString.Length - 3));
                if (!string.IsNullOrEmpty(encryptedValue))
                {
                    p = new Dictionary<string, string>();
                    p.Add("__mvhq", encryptedValue);
                    p.Add("__mvht", currentTimestampString);
                }
            }
            catch (Exception e)
            {
                p = paramList;
                Logger.Error("Could not encode webrequest data! Using clear values! " + e.Message);
            }
        }

        // The success handler publishes a Success event for whatever status the manager reports,
        // then maps that status to StatusCodes before calling onSuccess.
        var success = new PersistentConnectionManager.WebRequestResponse(
            (string error, int statusCode, string body) =>
            {
                SendRequestCompleteEvent(url, startRequestTime, WebRequestStatus.Success);
                StatusCodes responseStatus = StatusCodes.ERROR;
                if (statusCode == 200 || statusCode == 201)
                {
                    responseStatus = StatusCodes.OK;
                }
                else if (statusCode == 304)
                {
                    responseStatus = StatusCodes.NOT_MODIFIED;
                }

                if (callbacks.onSuccess != null)
                {
                    callbacks.onSuccess(new Result
                    {
                        status = responseStatus,
                        statusCode = statusCode,
                        error = error,
                        response = body
                    });
                }
            });

        // Retries restart from InternalExecute with the original paramList, not the encrypted p.
        // Each retry therefore encrypts again with a fresh timestamp, and it goes through BestHTTP
        // if the web-socket check now fails.
        var fail = new PersistentConnectionManager.WebRequestResponse(
            (string error, int statusCode, string body) =>
            {
                if (options != null && options.retryRequestOnFail && retryAttempts <= options.maxRetries)
                {
                    LogThreadSafe(url + " Failed retry " + retryAttempts + " of " + options.maxRetries);
                    retryAttempts++;
                    InternalExecute(url, paramList, callbacks, options);
                }
                else
                {
                    SendRequestCompleteEvent(url, startRequestTime, WebRequestStatus.Failed);
                    StatusCodes responseStatus = StatusCodes.ERROR;
                    if (statusCode == 200 || statusCode == 201)
                    {
                        responseStatus = StatusCodes.OK;
                    }
                    else if (statusCode == 304)
                    {
                        responseStatus = StatusCodes.NOT_MODIFIED;
                    }

                    if (callbacks.onFail != null)
                    {
                        callbacks.onFail(new Result
                        {
                            status = responseStatus,
                            statusCode = statusCode,
                            error = error,
                            response = body
                        });
                    }
                }
            });
        // options is non-null here because only InternalExecute's WebSocket case calls this
        // method.
        PersistentConnectionManager.Instance.WebRequest(url, p, success, fail, options.timeOut);
    }
}

/// <summary>
/// Event type published on the event bus; it declares WebRequestComplete as a nested subtype.
/// </summary>
public class WebRequestChannel : GameEvent
{
    public WebRequestChannel()
    {
    }

    public class WebRequestComplete : WebRequestChannel
    {
        /// <summary>
        /// Milliseconds, truncated to int by the sender.
        /// </summary>
        public long duration;
        public string baseUrl;
        public WebRequestStatus status;

        public WebRequestComplete(string url, long duration, WebRequestStatus status, bool trimUrl = true)
        {
            this.duration = duration;
            this.status = status;
            if (!string.IsNullOrEmpty(url))
            {
                // Trimming keeps everything up to and including the last slash, so a/b/c becomes
                // a/b/. A URL with no slash becomes an empty string because LastIndexOf returns
                // -1.
                baseUrl = trimUrl ? url.Substring(0, url.LastIndexOf("/") + 1) : url;
            }
            else
            {
                // A null or empty URL is stored as the literal text null.
                baseUrl = "null";
            }
        }

        public override string ToString()
        {
            return "WebRequestComplete: " + baseUrl + " was " + status + " in " + duration + " ms";
        }
    }
}
