// Replacement for the PlayerPrefsPlus and PlayerPrefsArray plug-ins: typed values (bool, colours,
// vectors, quaternions, rects) and arrays kept in UnityEngine.PlayerPrefs under the caller's own
// key, so PlayerPrefs.HasKey/DeleteKey see them. Numbers are written as invariant text; arrays as
// JSON. Written from the callers in src/ (MHPlayerPrefs); only the members they use.
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using UnityEngine;

public static class PlayerPrefsPlus
{
    public static bool HasKey(string key) => PlayerPrefs.HasKey(key);

    public static void SetInt(string key, int value) => PlayerPrefs.SetInt(key, value);
    public static void SetFloat(string key, float value) => PlayerPrefs.SetFloat(key, value);
    public static void SetString(string key, string value) => PlayerPrefs.SetString(key, value);
    public static void SetBool(string key, bool value) => PlayerPrefs.SetInt(key, value ? 1 : 0);
    public static void SetColour(string key, Color value) => SetParts(key, PrefParts.Of(value));
    public static void SetColour32(string key, Color32 value) => SetParts(key, PrefParts.Of(value));
    public static void SetVector2(string key, Vector2 value) => SetParts(key, PrefParts.Of(value));
    public static void SetVector3(string key, Vector3 value) => SetParts(key, PrefParts.Of(value));
    public static void SetVector4(string key, Vector4 value) => SetParts(key, PrefParts.Of(value));
    public static void SetQuaternion(string key, Quaternion value) => SetParts(key, PrefParts.Of(value));
    public static void SetRect(string key, Rect value) => SetParts(key, PrefParts.Of(value));

    public static int GetInt(string key, int defaultValue) => PlayerPrefs.GetInt(key, defaultValue);
    public static float GetFloat(string key, float defaultValue) => PlayerPrefs.GetFloat(key, defaultValue);
    public static string GetString(string key, string defaultValue) => PlayerPrefs.GetString(key, defaultValue);
    public static bool GetBool(string key, bool defaultValue) => PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
    public static Color GetColour(string key, Color defaultValue) => GetParts(key, 4, p => PrefParts.Colour(p), defaultValue);
    public static Color32 GetColour32(string key, Color32 defaultValue) => GetParts(key, 4, p => PrefParts.Colour32(p), defaultValue);
    public static Vector2 GetVector2(string key, Vector2 defaultValue) => GetParts(key, 2, p => new Vector2(p[0], p[1]), defaultValue);
    public static Vector3 GetVector3(string key, Vector3 defaultValue) => GetParts(key, 3, p => new Vector3(p[0], p[1], p[2]), defaultValue);
    public static Vector4 GetVector4(string key, Vector4 defaultValue) => GetParts(key, 4, p => new Vector4(p[0], p[1], p[2], p[3]), defaultValue);
    public static Quaternion GetQuaternion(string key, Quaternion defaultValue) => GetParts(key, 4, p => new Quaternion(p[0], p[1], p[2], p[3]), defaultValue);
    public static Rect GetRect(string key, Rect defaultValue) => GetParts(key, 4, p => new Rect(p[0], p[1], p[2], p[3]), defaultValue);

    private static void SetParts(string key, float[] parts) =>
        PlayerPrefs.SetString(key, string.Join(";", parts.Select(p => p.ToString("R", CultureInfo.InvariantCulture))));

    private static T GetParts<T>(string key, int count, Func<float[], T> make, T defaultValue)
    {
        var text = PlayerPrefs.GetString(key, null);
        if (text == null) return defaultValue;
        var parts = text.Split(';');
        if (parts.Length != count) return defaultValue;
        var values = new float[count];
        for (int i = 0; i < count; i++)
            if (!float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i])) return defaultValue;
        return make(values);
    }
}

public static class PlayerPrefsArray
{
    public static void SetIntArray(string key, int[] value) => Set(key, value);
    public static void SetFloatArray(string key, float[] value) => Set(key, value);
    public static void SetStringArray(string key, string[] value) => Set(key, value);
    public static void SetBoolArray(string key, bool[] value) => Set(key, value);
    public static void SetColourArray(string key, Color[] value) => SetParts(key, value, PrefParts.Of);
    public static void SetColour32Array(string key, Color32[] value) => SetParts(key, value, PrefParts.Of);
    public static void SetVector2Array(string key, Vector2[] value) => SetParts(key, value, PrefParts.Of);
    public static void SetVector3Array(string key, Vector3[] value) => SetParts(key, value, PrefParts.Of);
    public static void SetVector4Array(string key, Vector4[] value) => SetParts(key, value, PrefParts.Of);
    public static void SetQuaternionArray(string key, Quaternion[] value) => SetParts(key, value, PrefParts.Of);
    public static void SetRectArray(string key, Rect[] value) => SetParts(key, value, PrefParts.Of);

    /// <summary>The getters answer an empty array when the key holds no array.</summary>
    public static int[] GetIntArray(string key) => Get<int>(key);
    public static float[] GetFloatArray(string key) => Get<float>(key);
    public static string[] GetStringArray(string key) => Get<string>(key);
    public static bool[] GetBoolArray(string key) => Get<bool>(key);
    public static Color[] GetColourArray(string key) => GetParts(key, PrefParts.Colour);
    public static Color32[] GetColour32Array(string key) => GetParts(key, PrefParts.Colour32);
    public static Vector2[] GetVector2Array(string key) => GetParts(key, p => new Vector2(p[0], p[1]));
    public static Vector3[] GetVector3Array(string key) => GetParts(key, p => new Vector3(p[0], p[1], p[2]));
    public static Vector4[] GetVector4Array(string key) => GetParts(key, p => new Vector4(p[0], p[1], p[2], p[3]));
    public static Quaternion[] GetQuaternionArray(string key) => GetParts(key, p => new Quaternion(p[0], p[1], p[2], p[3]));
    public static Rect[] GetRectArray(string key) => GetParts(key, p => new Rect(p[0], p[1], p[2], p[3]));

    private static void Set<T>(string key, T[] value) => PlayerPrefs.SetString(key, JsonSerializer.Serialize(value ?? new T[0]));

    private static T[] Get<T>(string key)
    {
        var text = PlayerPrefs.GetString(key, null);
        if (text == null) return new T[0];
        try { return JsonSerializer.Deserialize<T[]>(text) ?? new T[0]; }
        catch (JsonException) { return new T[0]; }
    }

    private static void SetParts<T>(string key, T[] value, Func<T, float[]> parts) => Set(key, (value ?? new T[0]).Select(parts).ToArray());
    private static T[] GetParts<T>(string key, Func<float[], T> make) => Get<float[]>(key).Select(make).ToArray();
}

internal static class PrefParts
{
    public static float[] Of(Color c) => new[] { c.r, c.g, c.b, c.a };
    public static float[] Of(Color32 c) => new float[] { c.r, c.g, c.b, c.a };
    public static float[] Of(Vector2 v) => new[] { v.x, v.y };
    public static float[] Of(Vector3 v) => new[] { v.x, v.y, v.z };
    public static float[] Of(Vector4 v) => new[] { v.x, v.y, v.z, v.w };
    public static float[] Of(Quaternion q) => new[] { q.x, q.y, q.z, q.w };
    public static float[] Of(Rect r) => new[] { r.x, r.y, r.width, r.height };
    public static Color Colour(float[] p) => new Color(p[0], p[1], p[2], p[3]);
    public static Color32 Colour32(float[] p) => new Color32((byte)p[0], (byte)p[1], (byte)p[2], (byte)p[3]);
}
