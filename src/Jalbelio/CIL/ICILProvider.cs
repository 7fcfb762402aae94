/*
 * Status for multiple-identity handling, and a contract that pushes a document update to a server
 * and reports whether retries stay within a maximum.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using SimpleJSON;

namespace Jalbelio.CIL
{
    public enum CILManagerMultipleIdentitiesStatus
    {
        NotStarted,
        InProgress
    }

    public interface ICILProvider
    {
        /// <summary>
        /// updateProjectParams is passed by ref, so an implementation can replace the caller's
        /// JSONNode. The callbacks, useThreads and the pre-request failure action are optional and
        /// default to null or false.
        /// </summary>
        void UpdateDocumentToServer(int cilVersion, string gameId, ref JSONNode updateProjectParams,
            Dictionary<string, string> queryParams, Action<JSONNode, bool> onSuccess = null,
            Action<JSONNode, JSONNode, bool> onFailed = null, bool useThreads = false,
            Action updateFailedBeforeRequest = null);

        bool DidNotExceedMaxRetries();
    }
}
