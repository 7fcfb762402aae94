/*
 * Wraps a server response that describes one user identity across several games, checks it once in
 * the constructor, and then answers queries about it. The constructor checks in order: the
 * response, its error field, data, the required keys, the current game entry, cilId, globals, and
 * a device id or btoken. It sets success only if every check passes. A failed check or an
 * exception leaves success false, but any fields assigned before the failure stay set. Later
 * queries read the shared projectFields, globalFields and the rawData games array, and
 * UpdateLocalField edits projectFields in place.
 */
using System;
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.CIL;
using MHLogger = global::Logger;
using UnityEngine;
using Jalbelio.Currencies;
using SimpleJSON;

namespace Jalbelio.CIL
{
    public class CILDocument : BelriLin
    {
        public bool success { get; private set; }
        
        public string cilID { get; private set; }
        
        /// <summary>
        /// Server clock taken from data.now and converted through DateTimeUtil; both lifetime
        /// methods subtract register dates from this value.
        /// </summary>
        public DateTime currentServerUnixTime { get; private set; }
        
        /// <summary>
        /// The data.games entry whose game_id matched forGameID; it stays null if the constructor
        /// never reaches or finds a match.
        /// </summary>
        public JSONClass projectFields { get; private set; }

        /// <summary>
        /// Returns the custom_data node of the matched game entry, or null when no game entry was
        /// matched.
        /// </summary>
        public JSONNode projectCustomDataFields
        {
            get
            {
                if (projectFields == null)
                {
                    return null;
                }

                return projectFields["custom_data"];
            }
        }
        
        public JSONClass globalFields { get; private set; }
        
        public int projectCount { get; private set; }
        
        /// <summary>
        /// Set by both UpdateLocalField overloads and never reset to false after construction; it
        /// marks projectFields as edited locally since the response arrived.
        /// </summary>
        public bool isDirty { get; private set; }
        
        public bool isNewUser  { get; private set; }

        /// <summary>
        /// The response's data object; the cross-game queries rescan its games array on every call.
        /// </summary>
        private JSONNode rawData = null;
        private JSONNode serverResponse = null;

        public CILDocument(JSONNode serverResponse, string forGameID)
        {
            success = false;
            isDirty = false;
            this.serverResponse = serverResponse;
            
            try
            {
                // Every failure below is only logged and returns early, so the object still exists
                // with success false.
                if(serverResponse == null)
                {
                    Debug.LogError("Server response is empty (cil)!");
                    return;
                }

                if(serverResponse["error"] != null)
                {
                    Debug.LogError("Error in server response[data] (cil)" + serverResponse["error"].Value);
                    return;
                }

                if(!HasAllFields(serverResponse, new List<string>(new string[]{ "data" })))
                {
                    Debug.LogError("Data field not found in server response (cil)");
                    return;
                }

                rawData = serverResponse["data"];

                // All five keys must be present before any of them is read; a missing one stops
                // construction with success false.
                if(!HasAllFields(rawData, new List<string>(new string[]{ "globals", "games", "now", "new_user", "cilId" })))
                {
                    Debug.LogError("Missing field(s) in server response[data] (cil)");
                    return;
                }

                //Load CIL Id
                cilID = rawData["cilId"].Value;

                //Load Globals
                globalFields = rawData["globals"].AsObject;

                isNewUser = rawData["new_user"] != null && rawData["new_user"].AsBool;

                // The first games entry whose game_id equals forGameID wins. The cast throws if
                // that entry is not a JSON object, and the catch below logs it as a failure.
                foreach (var game in rawData["games"].AsArray)
                {
                    if (game["game_id"].Value == forGameID)
                    {
                        projectFields = (JSONClass)game;
                        break;
                    }
                }

                // An entry with no keys is treated the same as no match.
                if(projectFields == null || projectFields.Count == 0)
                {
                    Debug.LogError("Missing current game_id in server response[data] (cil)" + forGameID);
                    return;
                }

                // The literal text null is rejected along with null or empty values.
                if(string.IsNullOrEmpty(cilID) || cilID == "null")
                {
                    Debug.LogError("Missing cilID in server response[data] (cil)");
                    return;
                }

                if(globalFields == null || globalFields.Count == 0)
                {
                    Debug.LogError("Missing globalFields in server response[data] (cil)");
                    return;
                }

                // Runs after the globals check because both getters index globalFields. At least
                // one of device_id or btoken must be available.
                if(GetDeviceId() == null && GetFacebookBusinessToken() == null)
                {
                    Debug.LogError("Missing device_id AND btoken from server response[globals] (cil)");
                    return;
                }

                // Counts every games entry, the current game included.
                projectCount = rawData["games"].AsArray.Count;
                currentServerUnixTime = DateTimeUtil.UnixTimeStampToDateTime(rawData["now"].AsDouble);

                success = true;
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// A user flagged only as is_dolphin also counts as a payer. With onlyLocal false, the flag
        /// in any games entry counts.
        /// </summary>
        public bool IsPayer(bool onlyLocal = false)
        {
            bool isPayer = HasPositiveField("is_payer", onlyLocal);
            bool isDolphin = IsDolphin(onlyLocal);
            return isPayer || isDolphin;
        }

        /// <summary>
        /// Each flag is tested on its own: it counts only when it is not positive on the current
        /// game but is positive in some games entry. For example, local is_payer 1 together with
        /// another game's is_dolphin 1 still returns true.
        /// </summary>
        public bool IsPayerInOtherGames()
        {
            return HasPositiveFieldInOtherGames("is_payer") || HasPositiveFieldInOtherGames("is_dolphin") || HasPositiveFieldInOtherGames("is_whale");
        }
		
        public bool IsDolphin(bool onlyLocal = false)
        {
            return HasPositiveField("is_dolphin", onlyLocal);
        }

        public bool IsWhale(bool onlyLocal = false)
        {
            return HasPositiveField("is_whale", onlyLocal);
        }

        


        /// <summary>
        /// Tiers are checked from highest down, so a user with both is_whale and is_dolphin reports
        /// whale. With only is_dolphin 1 the result is dolphin, even though IsPayer would also be
        /// true.
        /// </summary>
        public DRADAFEN.PayingStatus GetPayingStatus(bool onlyLocal = false)
        {
            if(IsWhale(onlyLocal))
                return DRADAFEN.PayingStatus.whale;
            else if(IsDolphin(onlyLocal))
                return DRADAFEN.PayingStatus.dolphin;
            else if(IsPayer(onlyLocal))
                return DRADAFEN.PayingStatus.regular;
            else
                return DRADAFEN.PayingStatus.nonPayer;
        }
        
        /// <summary>
        /// Whole days between the current game's register_date and the server's now. TimeSpan.Days
        /// truncates, so 47 hours gives 1. Exceptions are logged and give 0.
        /// </summary>
        public int GetCurrentProjectLifetime()
        {
            try
            {
                DateTime registerTime = DateTimeUtil.UnixTimeStampToDateTime(projectFields["register_date"].AsDouble);
                TimeSpan lifeTimeTimeSpain = currentServerUnixTime - registerTime;
                return lifeTimeTimeSpain.Days;
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }

            return 0;
        }

        /// <summary>
        /// Uses the earliest known registration. Without globals.created_at, it starts from the
        /// current game's register_date and takes the minimum over all games, so 1000, 800 and 1200
        /// give 800. The result is whole days from that moment to now.
        /// </summary>
        public int GetBiggestLifetime()
        {
            try
            {
                var earliestRegisterDate = projectFields["register_date"].AsDouble;

                // When globals.created_at is present it replaces the per-game scan entirely, even
                // if some register_date is earlier.
                if (globalFields["created_at"] == null)
                {
                    foreach (var project in rawData["games"].AsArray)
                    {
                        if (project["register_date"].AsDouble < earliestRegisterDate)
                        {
                            earliestRegisterDate = project["register_date"].AsDouble;
                        }
                    }
                }
                else
                {
                    earliestRegisterDate = globalFields["created_at"].AsDouble;
                }

                DateTime registerTime = DateTimeUtil.UnixTimeStampToDateTime(earliestRegisterDate);
                TimeSpan lifeTimeTimeSpain = currentServerUnixTime - registerTime;
                return lifeTimeTimeSpain.Days;
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }

            return 0;
        }

        /// <summary>
        /// Checks the current game first, then every games entry unless onlyLocal is set. Errors
        /// are logged and treated as false.
        /// </summary>
        protected bool HasPositiveField(string fieldName, bool onlyLocal)
        {
            try
            {
                //check local
                if(HasPositiveValue(projectFields, fieldName))
                    return true;

                //check other games
                if(onlyLocal)
                    return false;
                foreach (var g in rawData["games"].AsArray)
                {
                    if(HasPositiveValue(g.AsObject, fieldName))
                        return true;
                }
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }

            return false;
        }

        /// <summary>
        /// Returns false at once when the flag is positive on the current game. Otherwise it scans
        /// all games entries, and since the current one was already found not positive, any hit
        /// comes from another game.
        /// </summary>
        protected bool HasPositiveFieldInOtherGames(string fieldName)
        {
            try
            {
                //check local
                if(HasPositiveValue(projectFields, fieldName))
                    return false;

                //check other games
                foreach (var g in rawData["games"].AsArray)
                {
                    if(HasPositiveValue(g.AsObject, fieldName))
                        return true;
                }
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }

            return false;
        }

        /// <summary>
        /// A field counts as positive when it is present and its integer value is above zero: 1 or
        /// 3 pass, while 0, negative values and absent fields fail. A null parent gives false.
        /// </summary>
        protected bool HasPositiveValue(JSONClass parent, string fieldName)
        {
            return parent != null && parent[fieldName] != null && parent[fieldName].AsInt > 0;
        }

        /// <summary>
        /// A user is a guest exactly when globals.btoken is absent or empty.
        /// </summary>
        public bool IsGuest()
        {
            return string.IsNullOrEmpty(globalFields["btoken"]);
        }

        public string GetFacebookBusinessToken()
        {
            return globalFields["btoken"];
        }

        public string GetDeviceId()
        {
            // device_id may be a single string or an array. The array form returns its first
            // element, so ["a","b"] gives "a".
            var deviceArr = globalFields["device_id"].AsArray;

            //old device_id is a string
            if (deviceArr == null || deviceArr.Count == 0)
            {
                return globalFields["device_id"];
            }

            //get first device_id if it's an array instead
            return deviceArr[0];
        }

        /// <summary>
        /// Matches either the scalar form of device_id or any element of the array form, using
        /// exact string comparison.
        /// </summary>
        public bool ContainsDeviceId(string deviceID)
        {
            var deviceArr = globalFields["device_id"].AsArray;

            //old version of cil might have device_id as string
            if (globalFields["device_id"].Value == deviceID)
            {
                return true;
            }

            //required for new version of cil since it might have an array of device_ids
            if (deviceArr != null && deviceArr.Count > 0)
            {
                foreach (var item in deviceArr)
                {
                    if (item.Value == deviceID)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True when any games entry carries this game_id, regardless of which game this document
        /// was built for.
        /// </summary>
        public bool HasPlayed(string gameID)
        {
            try
            {
                var theGames = rawData["games"].AsArray;
                foreach (var game in theGames)
                {
                    if (game["game_id"].Value == gameID)
                    {
                        return true;
                    }
                }
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }

            return false;
        }

        /// <summary>
        /// Returns the named field, as a string, from the first games entry with this game_id.
        /// Returns null when no entry matches or an exception is logged.
        /// </summary>
        public string GetFieldValueFor(string fieldName, string gameID)
        {
            try
            {
                var theGames = rawData["games"].AsArray;
                foreach (var game in theGames)
                {
                    if (game["game_id"].Value == gameID)
                    {
                        return game[fieldName];
                    }
                }
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }

            return null;
        }

        #region Checkers

        /// <summary>
        /// Returns false at the first absent key and logs it with the whole parent node. An empty
        /// key list returns true.
        /// </summary>
        protected bool HasAllFields(JSONNode parentNode, List<string> mandatoryFields)
        {
            try
            {
                foreach (var node in mandatoryFields)
                {
                    if(parentNode[node] == null)
                    {
                        MHLogger.Warn("HasAllFields Cannot find field " + node + " in " + parentNode.ToString());
                        return false;
                    }
                }
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }

            return true;
        }

        /// <summary>
        /// isDirty is set before the write, so it stays true even if the write throws. An existing
        /// node has its Value replaced in place; otherwise a new string node is added under the
        /// key.
        /// </summary>
        public void UpdateLocalField(string fieldName, string value)
        {
            try
            {
                isDirty = true;

                if (projectFields[fieldName] != null)
                {
                    projectFields[fieldName].Value = value;
                }
                else
                {
                    projectFields.Add(fieldName, new JSONData(value));
                }
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Assigns through the indexer, which replaces whatever node sits at that key instead of
        /// editing its value.
        /// </summary>
        public void UpdateLocalField(string fieldName, JSONNode value)
        {
            try
            {
                isDirty = true;
                
                projectFields[fieldName] = value;
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }
        
        #endregion

        #region Output

        /// <summary>
        /// Returns the node given to the constructor, which may be null.
        /// </summary>
        public JSONNode GetServerResponse()
        {
            return serverResponse;
        }

        #endregion

        public override string ToString()
        {
            // A document built from a null response prints as an empty string.
            if (serverResponse == null) return string.Empty;
            return serverResponse.ToString();
        }

        #region Currency
        
        /// <summary>
        /// The string overloads map the name through CurrenciesHelper.GetCurrencyName and pass the
        /// result to the CurrencyName versions.
        /// </summary>
        public bool HasCurrency(string currency)
        {
            return HasCurrency(CurrenciesHelper.GetCurrencyName(currency));
        }

        /// <summary>
        /// Each currency entry holds its name under n. Both sides are lowercased and trimmed before
        /// comparing, so a stored name with different case or surrounding spaces still matches the
        /// enum member's name.
        /// </summary>
        public bool HasCurrency(CurrencyName currency)
        {
            if (projectFields == null || projectFields.Count == 0)
            {
                return false;
            }

            var currencies = projectFields["currency"].Childs;
            foreach (JSONNode j in currencies)
            {
                string name = j["n"];
                if (name.ToLower().Trim() == currency.ToString().ToLower().Trim())
                {
                    return true;
                }
            }

            return false;
        }

        public int GetCurrency(string currency)
        {
            return GetCurrency(CurrenciesHelper.GetCurrencyName(currency));
        }

        /// <summary>
        /// Returns the q quantity of the first entry whose name matches. Returns 0 when nothing
        /// matches or no game entry exists.
        /// </summary>
        public int GetCurrency(CurrencyName currency)
        {
            if (projectFields == null || projectFields.Count == 0)
            {
                return 0;
            }

            var currencies = projectFields["currency"].Childs;
            foreach (JSONNode j in currencies)
            {
                string name = j["n"];
                int number = j["q"].AsInt;
                if (name.ToLower().Trim() == currency.ToString().ToLower().Trim())
                {
                    return number;
                }
            }

            return 0;
        }

        public bool HasCurrencyTimestamp(string currency)
        {
            return HasCurrencyTimestamp(CurrenciesHelper.GetCurrencyName(currency));
        }

        /// <summary>
        /// Only the first entry with a matching name is consulted; the result is true when that
        /// entry has a t field.
        /// </summary>
        public bool HasCurrencyTimestamp(CurrencyName currency)
        {
            if (projectFields == null || projectFields.Count == 0)
            {
                return false;
            }

            var currencies = projectFields["currency"].Childs;
            foreach (JSONNode j in currencies)
            {
                //get currency name
                string name = j["n"];
                //convert to lowercase and trim to compare
                if (name.ToLower().Trim() == currency.ToString().ToLower().Trim())
                {
                    return j["t"] != null;
                }
            }

            return false;
        }
		
        public int GetCurrencyTimestamp(string currency)
        {
            return GetCurrencyTimestamp(CurrenciesHelper.GetCurrencyName(currency));
        }

        /// <summary>
        /// Returns the t value of the first matching entry as an int. A result of 0 may mean no
        /// match, no game entry, or a stored zero, so HasCurrencyTimestamp tells these apart.
        /// </summary>
        public int GetCurrencyTimestamp(CurrencyName currency)
        {
            if (projectFields == null || projectFields.Count == 0)
            {
                return 0;
            }

            var currencies = projectFields["currency"].Childs;
            foreach (JSONNode j in currencies)
            {
                //get currency name
                string name = j["n"];
                //get timestamp
                int timestamp = j["t"].AsInt;
                //convert to lowercase and trim to compare
                if (name.ToLower().Trim() == currency.ToString().ToLower().Trim())
                {
                    return timestamp;
                }
            }

            return 0;
        }
        
        #endregion
        
        /// <summary>
        /// Prefers last_login. Otherwise it returns the largest value in login_days, so [3, 7, 5]
        /// gives 7. The running maximum starts at 0, so an array with only non-positive values also
        /// yields 0.
        /// </summary>
        public int GetLastLoginDate()
        {
            if (projectFields["last_login"] != null)
            {
                return projectFields["last_login"].AsInt;
            }
            else
            {
                var loginDays = projectFields["login_days"].AsArray;
                if (loginDays == null || loginDays.Count == 0)
                {
                    return 0;
                }

                int loginDay = 0;
                foreach (var day in loginDays)
                {
                    if (day.AsInt > loginDay)
                    {
                        loginDay = day.AsInt;
                    }
                }

                return loginDay;
            }
        }

        public double GetRegisterDate()
        {
            return projectFields["register_date"].AsDouble;
        }

        /// <summary>
        /// The raw data.now number as sent, unlike currentServerUnixTime, which holds the converted
        /// DateTime.
        /// </summary>
        public double GetResponseDate()
        {
            return rawData["now"].AsDouble;
        }
    }
}
