// Replacement for the LeanLoader plug-in: loads a JSON document from a URL over HTTP in the
// background, keeps a copy in a cache folder (used when the network fails) and hands the result
// to the caller's callbacks on the main thread; LeanJSON reads it. Written from its callers in
// src/; only the members they use. Placeholder backend hosts (*.example) go to the game-server
// stand-in (GameServer.ServerHost.Resolve), as in the other HTTP stand-ins.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Frankfort.Threading;
using SimpleJSON;
using UnityEngine;

public class LLOptions
{
    internal Action<LeanJSON> onLoadJson;
    internal Action<string> onError;

    public LLOptions setOnLoad(Action<LeanJSON> onLoad) { onLoadJson = onLoad; return this; }
    public LLOptions setOnError(Action<string> onError) { this.onError = onError; return this; }
}

/// <summary>A loaded JSON document.</summary>
public class LeanJSON
{
    private readonly JSONNode root;

    public LeanJSON(string text) { root = JSON.Parse(text); }

    /// <summary>The object under the key, its values as text (null when there is no such object).</summary>
    public object Object(string key)
    {
        var node = root == null ? null : root[key].AsObject;
        if (node == null) return null;
        var values = new Dictionary<string, string>();
        foreach (var pair in node) values[pair.Key] = pair.Value.AsObject != null || pair.Value.AsArray != null ? pair.Value.ToString() : pair.Value.Value;
        return values;
    }
}

public static class LeanLoader
{
    private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

    private static string CacheFolder => Path.Combine(Application.temporaryCachePath, "LeanLoader");

    private static string CacheFile(string url)
    {
        using (var sha = SHA1.Create())
            return Path.Combine(CacheFolder, BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(url))).Replace("-", "") + ".json");
    }

    public static void load(string url, LLOptions options)
    {
        Loom.StartSingleThread(() =>
        {
            string text = null, error = null;
            try
            {
                using (var response = client.GetAsync(GameServer.ServerHost.Resolve(new Uri(url))).GetAwaiter().GetResult())
                {
                    text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    if (!response.IsSuccessStatusCode) { error = (int)response.StatusCode + " " + response.ReasonPhrase; text = null; }
                }
                if (text != null)
                {
                    Directory.CreateDirectory(CacheFolder);
                    File.WriteAllText(CacheFile(url), text);
                }
            }
            catch (Exception e) { error = e.Message; }
            if (text == null && File.Exists(CacheFile(url))) text = File.ReadAllText(CacheFile(url));
            Loom.DispatchToMainThread(() =>
            {
                LeanJSON json = null;
                if (text != null)
                {
                    try { json = new LeanJSON(text); }
                    catch (Exception e) { error = e.Message; }
                }
                if (json != null) options.onLoadJson?.Invoke(json);
                else options.onError?.Invoke(error);
            });
        }, System.Threading.ThreadPriority.Normal);
    }

    public static void deleteCacheAll()
    {
        if (Directory.Exists(CacheFolder)) Directory.Delete(CacheFolder, true);
    }
}
