// Stand-in for the Facebook SDK for Unity (Facebook.Unity, Facebook.Unity.Settings): a sign-in
// service, not rebuilt. The user is a local profile from the setting GAME_FACEBOOK_PROFILE (an
// environment variable holding JSON such as {"id":"1001","name":"Ann Lee","first_name":"Ann",
// "token_for_business":"tfb1001"}); without it every login is cancelled. A login keeps its session
// in the data folder (as the SDK keeps it on the device) until LogOut. Graph requests for /me and
// /me/permissions answer from the profile and the session; app events are accepted and logged.
// Answers come on the next frame, as the SDK's do.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using UnityEngine.StandIn;

namespace Facebook.Unity
{
    /// <summary>
    /// Imitates the SDK's static FB entry point. Init, each login, each Graph call and the token
    /// refresh queue their answer with ServiceCallbacks.NextFrame, while LogOut and the app-event
    /// calls act at once. AccessToken.CurrentAccessToken is the shared session state: Init reloads
    /// it from the session file, login replaces and saves it, and Engine.ResetHooks clears it along
    /// with IsInitialized.
    /// </summary>
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        string RawResult { get; }
        bool Cancelled { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult { }

    public interface IAccessTokenRefreshResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    internal class Result : ILoginResult, IGraphResult, IAccessTokenRefreshResult
    {
        public string Error { get; set; }
        public string RawResult { get; set; }
        public bool Cancelled { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; }
        public AccessToken AccessToken { get; set; }

        public override string ToString()
        {
            return "Result {error=" + Utilities.ToStringNullOk(Error) + ", cancelled=" + Cancelled + ", raw=" + Utilities.ToStringNullOk(RawResult) + "}";
        }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }
        public DateTime ExpirationTime { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }
        public string UserId { get; private set; }
        public DateTime? LastRefresh { get; internal set; }

        public AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions, DateTime? lastRefresh)
        {
            TokenString = tokenString;
            UserId = userId;
            ExpirationTime = expirationTime;
            Permissions = permissions.ToList();
            LastRefresh = lastRefresh;
        }

        public string ToJson()
        {
            return JsonSerializer.Serialize(new Dictionary<string, object>
            {
                { "token", TokenString }, { "user_id", UserId }, { "expiration_time", ExpirationTime.ToString("o") },
                { "permissions", Permissions.ToArray() }, { "last_refresh", LastRefresh?.ToString("o") }
            });
        }
    }

    public static class Utilities
    {
        public static string ToStringNullOk(object obj)
        {
            return obj == null ? "null" : obj.ToString();
        }
    }

    public static class FB
    {
        private const string ProfileSetting = "GAME_FACEBOOK_PROFILE";
        private const string SessionFile = "facebook_session.json";

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;
        public static string AppId => Settings.FacebookSettings.AppId;

        static FB()
        {
            Engine.ResetHooks += () => { IsInitialized = false; AccessToken.CurrentAccessToken = null; };
        }

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            // This stub ignores onHideUnity and authResponse, while the SDK calls onHideUnity when
            // the game is hidden behind a Facebook dialog.
            ServiceCallbacks.NextFrame(() =>
            {
                IsInitialized = true;
                AccessToken.CurrentAccessToken = LoadSession();
                onInitComplete?.Invoke();
            });
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            LogIn(permissions, callback);
        }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            LogIn(permissions, callback);
        }

        private static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            List<string> asked = (permissions ?? new string[0]).ToList();
            ServiceCallbacks.NextFrame(() =>
            {
                Dictionary<string, string> profile = Profile();
                var result = new Result();
                if (profile == null || !profile.ContainsKey("id"))
                {
                    Debug.Log("[Facebook stand-in] login cancelled: no " + ProfileSetting + " profile set");
                    result.Cancelled = true;
                    result.RawResult = "{\"cancelled\":true}";
                }
                else
                {
                    IEnumerable<string> granted = AccessToken.CurrentAccessToken != null && AccessToken.CurrentAccessToken.UserId == profile["id"]
                        ? AccessToken.CurrentAccessToken.Permissions.Union(asked) : asked;
                    // Every asked permission is granted with no dialog, and the token runs for 60
                    // days from now; in the SDK the user chooses the permissions and the server
                    // sets the expiry.
                    AccessToken.CurrentAccessToken = new AccessToken("standin-" + Guid.NewGuid().ToString("N"), profile["id"], DateTime.UtcNow.AddDays(60), granted, DateTime.UtcNow);
                    SaveSession(AccessToken.CurrentAccessToken);
                    Debug.Log("[Facebook stand-in] logged in as " + profile["id"]);
                    result.AccessToken = AccessToken.CurrentAccessToken;
                    result.RawResult = AccessToken.CurrentAccessToken.ToJson();
                    result.ResultDictionary = new Dictionary<string, object> { { "user_id", profile["id"] }, { "access_token", result.AccessToken.TokenString } };
                }
                callback?.Invoke(result);
            });
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
            File.Delete(SessionPath());
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            ServiceCallbacks.NextFrame(() =>
            {
                var result = new Result();
                Dictionary<string, string> profile = Profile();
                string path = query.Split('?')[0].TrimEnd('/');
                if (!IsLoggedIn || profile == null || profile.GetValueOrDefault("id") != AccessToken.CurrentAccessToken.UserId)
                {
                    result.Error = "An active access token must be used to query information about the current user.";
                }
                else if (method == HttpMethod.GET && path == "/me")
                {
                    // Without a fields parameter only id comes back, while the Graph API gives id
                    // and name for /me by default.
                    var fields = new Dictionary<string, object> { { "id", profile["id"] } };
                    foreach (string field in QueryFields(query))
                    {
                        if (profile.TryGetValue(field, out string value)) fields[field] = value;
                    }
                    result.ResultDictionary = fields;
                }
                else if (method == HttpMethod.GET && path == "/me/permissions")
                {
                    // Every permission is reported as granted, whereas the Graph API also lists
                    // declined ones.
                    List<object> data = AccessToken.CurrentAccessToken.Permissions
                        .Select(p => (object)new Dictionary<string, object> { { "permission", p }, { "status", "granted" } }).ToList();
                    result.ResultDictionary = new Dictionary<string, object> { { "data", data } };
                }
                else
                {
                    result.Error = "The stand-in answers GET /me and /me/permissions only, not " + method + " " + query;
                }
                result.RawResult = result.Error == null ? JsonSerializer.Serialize(result.ResultDictionary) : null;
                callback?.Invoke(result);
            });
        }

        public static void ActivateApp()
        {
            Debug.Log("[Facebook stand-in] app activated");
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            Debug.Log("[Facebook stand-in] app event " + logEvent + " " + Utilities.ToStringNullOk(valueToSum) + " " + Describe(parameters));
        }

        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
        {
            Debug.Log("[Facebook stand-in] purchase " + logPurchase + " " + currency + " " + Describe(parameters));
        }

        public static class Mobile
        {
            public static void RefreshCurrentAccessToken(FacebookDelegate<IAccessTokenRefreshResult> callback = null)
            {
                ServiceCallbacks.NextFrame(() =>
                {
                    var result = new Result();
                    if (AccessToken.CurrentAccessToken == null)
                    {
                        result.Error = "No active access token";
                    }
                    else
                    {
                        // Only LastRefresh moves, and the token string and expiry stay as they
                        // were, unlike the SDK, which fetches a new token.
                        AccessToken.CurrentAccessToken.LastRefresh = DateTime.UtcNow;
                        result.AccessToken = AccessToken.CurrentAccessToken;
                        result.RawResult = AccessToken.CurrentAccessToken.ToJson();
                    }
                    callback?.Invoke(result);
                });
            }
        }

        private static IEnumerable<string> QueryFields(string query)
        {
            int start = query.IndexOf("fields=", StringComparison.Ordinal);
            if (start < 0) return new string[0];
            return query.Substring(start + "fields=".Length).Split('&')[0].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static string Describe(Dictionary<string, object> parameters)
        {
            return parameters == null ? "{}" : "{" + string.Join(", ", parameters.Select(p => p.Key + "=" + Utilities.ToStringNullOk(p.Value))) + "}";
        }

        private static Dictionary<string, string> Profile()
        {
            string setting = Environment.GetEnvironmentVariable(ProfileSetting);
            if (string.IsNullOrEmpty(setting)) return null;
            try
            {
                using (JsonDocument document = JsonDocument.Parse(setting))
                {
                    return document.RootElement.EnumerateObject().ToDictionary(p => p.Name, p => p.Value.ToString());
                }
            }
            catch (JsonException e)
            {
                Debug.LogError("[Facebook stand-in] " + ProfileSetting + " is not a JSON object: " + e.Message);
                return null;
            }
        }

        private static string SessionPath()
        {
            return Path.Combine(Application.persistentDataPath, SessionFile);
        }

        private static void SaveSession(AccessToken token)
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(SessionPath(), token.ToJson());
        }

        /// <summary>The kept session counts only while the profile setting names the same user.</summary>
        private static AccessToken LoadSession()
        {
            if (!File.Exists(SessionPath())) return null;
            using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(SessionPath())))
            {
                JsonElement root = document.RootElement;
                string userId = root.GetProperty("user_id").GetString();
                DateTime expiration = DateTime.Parse(root.GetProperty("expiration_time").GetString()).ToUniversalTime();
                Dictionary<string, string> profile = Profile();
                if (profile == null || profile.GetValueOrDefault("id") != userId || expiration < DateTime.UtcNow) return null;
                return new AccessToken(root.GetProperty("token").GetString(), userId, expiration,
                    root.GetProperty("permissions").EnumerateArray().Select(p => p.GetString()), DateTime.UtcNow);
            }
        }
    }
}

namespace Facebook.Unity.Settings
{
    public static class FacebookSettings
    {
        /// <summary>The app id setting, GAME_FACEBOOK_APP_ID; empty when it is not set.</summary>
        public static string AppId => Environment.GetEnvironmentVariable("GAME_FACEBOOK_APP_ID") ?? string.Empty;
    }
}
