/*
 * CILMHModule holds the CIL module's settings and, on app start, picks which CIL manager to
 * create. CILProvider sends a game's document changes to a versioned User endpoint through
 * CILWebRequestProvider. It hands the caller a fresh empty params object, publishes a sync-start
 * event and reports the server result through success or failure callbacks. Along the way it keeps
 * a count of consecutive failures that DidNotExceedMaxRetries checks against a fixed limit.
 */
using System;
using System.Collections.Generic;
using Jalbelio;
using Jalbelio.Base;
using Jalbelio.CIL;
using Jalbelio.Events;
using Jalbelio.Framework.Modules;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// Module settings use string or bool defaults; the multiple_identities flag decides which manager
/// class AtStartApp builds.
/// </summary>
[Serializable]
public class CILMHModule : MHModule
{
    public MHModuleProperty retry_s = new MHModuleProperty("retry_s", "15");
    public MHModuleProperty retry_max = new MHModuleProperty("retry_max", "5");
    public MHModuleProperty wait_after_update_sec = new MHModuleProperty("wait_after_update_sec", "0.7");
    public MHModuleProperty idle_minutes_auto_sync = new MHModuleProperty("idle_minutes_auto_sync", "15");
    public MHModuleProperty facebook_connection = new MHModuleProperty("facebook_connection", true);
    public MHModuleProperty multiple_identities_support = new MHModuleProperty("multiple_identities", false);
    public MHModuleProperty splash_wait_for_cil = new MHModuleProperty("splash_wait_for_cil", false);

    public CILManager chief { get; private set; }

    /// <summary>
    /// When the module is disabled this returns early, so chief stays null and code reading it must
    /// expect that.
    /// </summary>
    public override void AtStartApp()
    {
        if (enabled.AsBool == false) return;

        if (multiple_identities_support.AsBool)
            chief = new CILManagerMultipleIdentitiesSimplified();
        else
            chief = new CILManager();
    }

    public override List<Type> GetDependenciesSlugs()
    {
        List<Type> dependencies = new List<Type>(2);
        dependencies.Add(typeof(FacebookMHModule));
        dependencies.Add(typeof(UserManagerMHModule));
        return dependencies;
    }
}

namespace Jalbelio.CIL
{
    public class CILProvider : BelriLin, ICILProvider
    {
        /// <summary>
        /// Goes up on every failed or empty response and back to 0 on any non-null success, so it
        /// counts consecutive failures only.
        /// </summary>
        int currentFailedRetries = 0;
        CILWebRequestProvider cilRequestProvider;
        CILMHModule module;

        /// <summary>
        /// Fixed at 5 in this class and not read from the module's retry_max property.
        /// </summary>
        int syncFailMaxRetries = 5;
        int requestTimeOutDuration = 30000;

        public CILProvider()
        {
            // May be null; UpdateDocumentToServer checks for that before doing anything.
            module = GetMHModule<CILMHModule>();
            cilRequestProvider = new CILWebRequestProvider();
        }

        /// <summary>
        /// The caller's updateProjectParams is swapped, through ref, for an empty JSON object. The
        /// original is sent as the "json" post field. A deep copy goes to onFailed so the caller
        /// still has the unsent content.
        /// </summary>
        public void UpdateDocumentToServer(
            int version,
            string gameId,
            ref JSONNode updateProjectParams,
            Dictionary<string, string> queryParams,
            Action<JSONNode, bool> onSuccess = null,
            Action<JSONNode, JSONNode, bool> onFailed = null,
            bool useThreads = false,
            Action updateFailedBeforeRequest = null)
        {
            // Returns without calling any callback, so the caller is never told that nothing was
            // sent.
            if (module == null || !module.enabled.AsBool)
                return;

            var postParams = new Dictionary<string, string>(5);
            var projectParams = updateProjectParams;
            // Copied before the reset below, so onFailed gets the original content rather than the
            // empty object.
            var projectParamsCopy = JSONHelper.DeepCopy(projectParams);
            var expectingNewIdentity = false;

            try
            {
                // A last_login entry marks the request as expecting a new identity. That flag goes
                // to the SyncStarted event and to both callbacks.
                expectingNewIdentity = updateProjectParams["last_login"] != null;
                // Only the caller's variable is replaced; projectParams still points to the
                // original node, which is serialized below.
                updateProjectParams = JSON.Parse("{}");

                // The query loop assigns with the indexer, so a queryParams key "game" overrides
                // this value. "json" is set after the loop, so it always wins over any "json"
                // query key.
                postParams.Add("game", gameId);

                foreach (string key in queryParams.Keys)
                {
                    postParams[key] = queryParams[key];
                }

                postParams["json"] = projectParams.ToString();
            }
            catch (Exception e)
            {
                // Failures here call only updateFailedBeforeRequest, not onFailed. If the
                // exception came after the reset above, the caller's params are already empty.
                Debug.LogException(e);
                if (updateFailedBeforeRequest != null)
                    updateFailedBeforeRequest();
                return;
            }

            try
            {
                EventBus.Instance.Publish(new CilEventChannel.SyncStarted(expectingNewIdentity));

                var options = new WebRequest.Options(requestTimeOutDuration);
                options.requestType = WebRequest.RequestType.WebSocket;
                // Automatic retry is off, so each failed attempt reaches the callbacks below and
                // is counted once.
                options.retryRequestOnFail = false;

                cilRequestProvider.SendDataToServer(
                    GetApiUrl(version),
                    postParams,
                    expectingNewIdentity,
                    resultSuccess =>
                    {
                        // A null success payload is treated as a failure: the counter goes up and
                        // onFailed gets a null response.
                        if (resultSuccess == null)
                        {
                            currentFailedRetries++;

                            if (onFailed != null)
                                onFailed(resultSuccess, projectParamsCopy, expectingNewIdentity);
                        }
                        else
                        {
                            currentFailedRetries = 0;

                            if (onSuccess != null)
                                onSuccess(resultSuccess, expectingNewIdentity);
                        }
                    },
                    resultFailed =>
                    {
                        currentFailedRetries++;

                        if (onFailed != null)
                            onFailed(resultFailed, projectParamsCopy, expectingNewIdentity);
                    },
                    options);
            }
            catch (Exception e)
            {
                // Exceptions from publishing or starting the request leave the failure counter
                // untouched and take the before-request path.
                Debug.LogException(e);
                if (updateFailedBeforeRequest != null)
                    updateFailedBeforeRequest();
            }
        }

        /// <summary>
        /// For version 3 this returns the configured base URL followed by "/cil3/v3/User".
        /// </summary>
        protected string GetApiUrl(int version)
        {
            return ConfigManager.ConfigUrls.Mhapi_base + "/cil3/v" + version + "/User";
        }

        /// <summary>
        /// With the limit of 5, this is true for counts 0 to 4. After five failures in a row it
        /// stays false until a success resets the count.
        /// </summary>
        public bool DidNotExceedMaxRetries()
        {
            return currentFailedRetries < syncFailMaxRetries;
        }
    }
}
