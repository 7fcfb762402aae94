/*
 * Builds the request that fetches cross-promos: client identity and version, app version, session,
 * timestamp, lowercase culture and a stored request hash, sent to the Xpromo base URL plus "Get".
 * Nothing is returned to the caller. Success and failure are published on the EventBus as
 * XPromoChannel events, so listeners must be subscribed before the response arrives.
 */
using System.Collections.Generic;
using UnityEngine;
using Jalbelio.Events;

namespace CrossPromo
{
    public class Api
    {
        public class Result
        {
            public string response = string.Empty;
            public WebRequest.StatusCodes statusCode;

            public Result()
            {}
        }

        /// <summary>
        /// Passed to WebRequest.Options as its timeout; the two constants below turn on retrying
        /// after failure, capped at five retries.
        /// </summary>
        private const int timeout = 30000;
        private const bool retryRequest = true;
        private const int maxRetries = 5;

        public Api()
        {}

        public static void GetCrossPromos()
        {
            Dictionary<string,string> requestParams = new Dictionary<string, string>();
            requestParams.Add("client_identifier", MHCrossPromo.GetIdentifier());
            requestParams.Add("client_version", MHCrossPromo.VERSION);
            requestParams.Add("app_version", ConfigManager.ConfigVersion.GetFullVersion());

            requestParams.Add("client_session", MHCrossPromo.GetSessionId());
            requestParams.Add("client_timestamp", DateTimeUtil.GetUnixTimestamp().ToString());
            requestParams.Add("culture", Language.CurrentLanguage().ToString().ToLower());
            // Debug builds add a fixed debug parameter; other builds send none.
            if(Debug.isDebugBuild){
                requestParams.Add("debug", "DEBUG_KEY_PLACEHOLDER");
            }
            // The last stored request hash is sent back. A null from preferences becomes an empty
            // string, so req_hash is always present.
            string reqHash = MHPlayerPrefs.GetPref("mhxp_req_hash", string.Empty);
            if(reqHash == null){
                reqHash = string.Empty;
            }
            requestParams.Add ("req_hash", reqHash);


            WebRequest request = new WebRequest();
            WebRequest.WebRequestCallback callback = new WebRequest.WebRequestCallback(
                new WebRequest.WebRequestCallback.OnSuccess(delegate(WebRequest.Result result) {
                    EventBus.Instance.Publish (new XPromoChannel.OnSuccess(){response = new Api.Result(){response = result.response, statusCode = result.status}});
                }),
                new WebRequest.WebRequestCallback.OnFail(delegate(WebRequest.Result result) {
                    // On failure the event carries a null response with only the status code, so
                    // handlers must not read response text.
                    EventBus.Instance.Publish (new XPromoChannel.OnFail(){response = new Api.Result(){response = null, statusCode = result.status}});
                }));
            WebRequest.Options options = new WebRequest.Options(timeout);
            options.requestType = WebRequest.RequestType.WebSocket;
            options.retryRequestOnFail = retryRequest;
            options.maxRetries = maxRetries;
            options.addDefaultParams = false;
            request.Execute(ConfigManager.ConfigUrls.Xpromo_base + "Get", requestParams, callback, options);
        }
    }
}
