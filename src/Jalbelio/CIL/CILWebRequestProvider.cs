/*
 * Sends one WebRequest to the given URL with the given post parameters. It wraps the caller's two
 * callbacks so each gets the response parsed as JSON, and publishes a persistent-connection event
 * just before the send. Null options become default options. Any exception while setting up or
 * starting the request is logged and swallowed, so neither callback runs in that case. The
 * expectingNewIdentity argument is not used by this method.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Framework.PersistentConnection;

namespace Jalbelio.CIL
{
    public class CILWebRequestProvider : BelriLin
    {

        public void SendDataToServer(
            string apiURL,
            Dictionary<string, string> paramList,
            bool expectingNewIdentity,
            Action<JSONNode> onSuccess,
            Action<JSONNode> onFailed,
            WebRequest.Options options)
        {
            try
            {
                var request = new WebRequest();

                WebRequest.WebRequestCallback.OnSuccess onSuccessPR = (result) =>
                {
                    if (onSuccess != null)
                        onSuccess(result.GetResponseAsJSON());
                };

                WebRequest.WebRequestCallback.OnFail onFailedPR = (result) =>
                {
                    if (onFailed != null)
                        onFailed(result.GetResponseAsJSON());
                };

                // Published before Execute, so the event goes out even when Execute then throws.
                EventBus.Instance.Publish(new PersistentConnectionChannel.SendWWWRequestEvent("CILWebRequestSendDataToServer"));

                if (options == null)
                    options = new WebRequest.Options();

                request.Execute(apiURL, paramList,
                                new WebRequest.WebRequestCallback(onSuccessPR, onFailedPR),
                                options);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

        }
    }
}
