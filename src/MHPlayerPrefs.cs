/*
 * Static facade over PlayerPrefsPlus for single values and PlayerPrefsArray for arrays, with
 * deletion going to Unity's PlayerPrefs. Every setter and DeletePref writes and then sets a shared
 * dirty flag. Callers then call Save, which hands off to a debouncer held by the lazily created
 * singleton; that debouncer's callback calls PlayerPrefs.Save and clears the flag, but only when
 * the flag is set. Scalar getters pass their default to PlayerPrefsPlus, while array getters
 * return the default themselves when the key is absent.
 */
using Jalbelio.Base;
using System;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.Events;

public class MHPlayerPrefs
{
    /// <summary>
    /// This static flag is shared by all callers: every SetPref overload and DeletePref set it, and
    /// only the save callback clears it after a write.
    /// </summary>
    private static bool _isDirty = false;
    public static bool isDirty
    {
        get
        {
            return _isDirty;
        }
        // The private setter keeps outside code from clearing the flag; only this class changes
        // it.
        private set
        {
            _isDirty = value;
        }
    }

    private DebounceCallback saveThrottled; // save changes every 1 second if there are changes

    // for debugging
    private static Action OnLoadingDone;

    // Singleton stuff
    private static MHPlayerPrefs instance;
    public static MHPlayerPrefs Instance
    {
        get
        {
            // The instance is built on first access together with its debouncer, so the callback
            // below exists before any Save call can reach it.
            if (instance == null)
            {
                instance = new MHPlayerPrefs();

                instance.saveThrottled = new DebounceCallback(() =>
               {
                   if (MHPlayerPrefs.isDirty)
                   {
                       // PlayerPrefs.Save writes pending preference changes to disk; once the flag
                       // is cleared, a later write must set it again before another flush happens.
                       PlayerPrefs.Save();
                       MHPlayerPrefs.isDirty = false;
                   }
               }, 1f, string.Empty);

            }

            return instance;
        }
    }

    // Use this for initialization
    public MHPlayerPrefs()
    {

    }

    public static bool HasKey(string key)
    {
        // This check also gates the array getters below.
        return PlayerPrefsPlus.HasKey(key);
    }

    /// <summary>
    /// T1: int, float, string, bool
    /// T2: color, color32, vector2, vector3, vector4, quaternion, rect
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    public static void SetPref(string key, int value)
    {
        // Writes only mark the data dirty; nothing is flushed until Save is called.
        PlayerPrefsPlus.SetInt(key, value);

        isDirty = true;
    }

    public static void SetPref(string key, float value)
    {
        PlayerPrefsPlus.SetFloat(key, value);

        isDirty = true;
    }

    public static void SetPref(string key, string value)
    {
        PlayerPrefsPlus.SetString(key, value);

        isDirty = true;
    }

    public static void SetPref(string key, bool value)
    {
        PlayerPrefsPlus.SetBool(key, value);

        isDirty = true;
    }

    public static void SetPref(string key, Color value)
    {
        PlayerPrefsPlus.SetColour(key, value);

        isDirty = true;
    }

    public static void SetPref(string key, Color32 value)
    {
        PlayerPrefsPlus.SetColour32(key, value);

        isDirty = true;
    }

    public static void SetPref(string key, Vector2 value)
    {
        PlayerPrefsPlus.SetVector2(key, value);

        isDirty = true;
    }

    public static void SetPref(string key, Vector3 value)
    {
        PlayerPrefsPlus.SetVector3(key, value);

        isDirty = true;
    }

    public static void SetPref(string key, Vector4 value)
    {
        PlayerPrefsPlus.SetVector4(key, value);

        isDirty = true;
    }

    public static void SetPref(string key, Quaternion value)
    {
        PlayerPrefsPlus.SetQuaternion(key, value);

        isDirty = true;
    }

    public static void SetPref(string key, Rect value)
    {
        PlayerPrefsPlus.SetRect(key, value);

        isDirty = true;
    }

    /// <summary>
    /// T1: int, float, string, bool
    /// T2: color, color32, vector2, vector3, vector4, quaternion, rect
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    public static void SetPref(string key, int[] value)
    {
        // Arrays go through PlayerPrefsArray while single values use PlayerPrefsPlus; both still
        // rely on Save for flushing.
        PlayerPrefsArray.SetIntArray(key, value);

        isDirty = true;
    }

    public static void SetPref(string key, float[] value)
    {
        PlayerPrefsArray.SetFloatArray(key, value);

        isDirty = true;
    }

    public static void SetPref(string key, string[] value)
    {
        PlayerPrefsArray.SetStringArray(key, value);

        isDirty = true;
    }

    public static void SetPref(string key, bool[] value)
    {
        PlayerPrefsArray.SetBoolArray(key, value);

        isDirty = true;
    }

    public static void SetPref(string key, Color[] value)
    {
        PlayerPrefsArray.SetColourArray(key, value);

        isDirty = true;
    }

    public static void SetPref(string key, Color32[] value)
    {
        PlayerPrefsArray.SetColour32Array(key, value);

        isDirty = true;
    }

    public static void SetPref(string key, Vector2[] value)
    {
        PlayerPrefsArray.SetVector2Array(key, value);

        isDirty = true;
    }

    public static void SetPref(string key, Vector3[] value)
    {
        PlayerPrefsArray.SetVector3Array(key, value);

        isDirty = true;
    }

    public static void SetPref(string key, Vector4[] value)
    {
        PlayerPrefsArray.SetVector4Array(key, value);

        isDirty = true;
    }

    public static void SetPref(string key, Quaternion[] value)
    {
        PlayerPrefsArray.SetQuaternionArray(key, value);

        isDirty = true;
    }

    public static void SetPref(string key, Rect[] value)
    {
        PlayerPrefsArray.SetRectArray(key, value);

        isDirty = true;
    }


    /// <summary>
    /// T1: E, int, float, string, bool
    /// T2: color, color32, vector2, vector3, vector4, quaternion, rect
    /// </summary>
    /// <param name="key"></param>
    /// <param name="defaultValue"></param>
    public static int GetPref(string key, int defaultValue = default(int))
    {
        // Reads never touch the dirty flag, and the default is handed to PlayerPrefsPlus
        // unchanged.
        return PlayerPrefsPlus.GetInt(key, defaultValue);
    }

    public static float GetPref(string key, float defaultValue = default(float))
    {
        return PlayerPrefsPlus.GetFloat(key, defaultValue);
    }

    public static string GetPref(string key, string defaultValue = default(string))
    {
        return PlayerPrefsPlus.GetString(key, defaultValue);
    }

    public static bool GetPref(string key, bool defaultValue = default(bool))
    {
        return PlayerPrefsPlus.GetBool(key, defaultValue);
    }

    /// <summary>
    /// The parameter default is default(Color), which is transparent black with all four channels
    /// at zero.
    /// </summary>
    public static Color GetPref(string key, Color defaultValue = default(Color))
    {
        return PlayerPrefsPlus.GetColour(key, defaultValue);
    }

    public static Color32 GetPref(string key, Color32 defaultValue = default(Color32))
    {
        return PlayerPrefsPlus.GetColour32(key, defaultValue);
    }

    public static Vector2 GetPref(string key, Vector2 defaultValue = default(Vector2))
    {
        return PlayerPrefsPlus.GetVector2(key, defaultValue);
    }

    public static Vector3 GetPref(string key, Vector3 defaultValue = default(Vector3))
    {
        return PlayerPrefsPlus.GetVector3(key, defaultValue);
    }

    public static Vector4 GetPref(string key, Vector4 defaultValue = default(Vector4))
    {
        return PlayerPrefsPlus.GetVector4(key, defaultValue);
    }

    public static Quaternion GetPref(string key, Quaternion defaultValue = default(Quaternion))
    {
        // The parameter default is default(Quaternion), all zeros rather than identity, so callers
        // who want identity must pass it themselves.
        return PlayerPrefsPlus.GetQuaternion(key, defaultValue);
    }

    public static Rect GetPref(string key, Rect defaultValue = default(Rect))
    {
        return PlayerPrefsPlus.GetRect(key, defaultValue);
    }

    /// <summary>
    /// T1: E, int, float, string, bool
    /// T2: color, color32, vector2, vector3, vector4, quaternion, rect
    /// </summary>
    /// <param name="key"></param>
    /// <param name="defaultValue"></param>
    public static int[] GetPrefArray(string key, int[] defaultValue = default(int[]))
    {
        // A missing key returns the caller's default, which is null when omitted, without calling
        // PlayerPrefsArray; a present key is read with no fallback.
        return HasKey(key) ? PlayerPrefsArray.GetIntArray(key) : defaultValue;
    }

    public static float[] GetPrefArray(string key, float[] defaultValue = default(float[]))
    {
        return HasKey(key) ? PlayerPrefsArray.GetFloatArray(key) : defaultValue;
    }

    public static string[] GetPrefArray(string key, string[] defaultValue = default(string[]))
    {
        return HasKey(key) ? PlayerPrefsArray.GetStringArray(key) : defaultValue;
    }

    public static bool[] GetPrefArray(string key, bool[] defaultValue = default(bool[]))
    {
        return HasKey(key) ? PlayerPrefsArray.GetBoolArray(key) : defaultValue;
    }

    public static Color[] GetPrefArray(string key, Color[] defaultValue = default(Color[]))
    {
        return HasKey(key) ? PlayerPrefsArray.GetColourArray(key) : defaultValue;
    }

    public static Color32[] GetPrefArray(string key, Color32[] defaultValue = default(Color32[]))
    {
        return HasKey(key) ? PlayerPrefsArray.GetColour32Array(key) : defaultValue;
    }

    public static Vector2[] GetPrefArray(string key, Vector2[] defaultValue = default(Vector2[]))
    {
        return HasKey(key) ? PlayerPrefsArray.GetVector2Array(key) : defaultValue;
    }

    public static Vector3[] GetPrefArray(string key, Vector3[] defaultValue = default(Vector3[]))
    {
        return HasKey(key) ? PlayerPrefsArray.GetVector3Array(key) : defaultValue;
    }

    public static Vector4[] GetPrefArray(string key, Vector4[] defaultValue = default(Vector4[]))
    {
        return HasKey(key) ? PlayerPrefsArray.GetVector4Array(key) : defaultValue;
    }

    public static Quaternion[] GetPrefArray(string key, Quaternion[] defaultValue = default(Quaternion[]))
    {
        return HasKey(key) ? PlayerPrefsArray.GetQuaternionArray(key) : defaultValue;
    }

    public static Rect[] GetPrefArray(string key, Rect[] defaultValue = default(Rect[]))
    {
        return HasKey(key) ? PlayerPrefsArray.GetRectArray(key) : defaultValue;
    }


    public static void DeletePref(string key)
    {
        // Deletion goes to Unity's PlayerPrefs directly rather than the wrapper, and it marks the
        // data dirty so the next Save flushes the removal.
        PlayerPrefs.DeleteKey(key);

        isDirty = true;
    }
    public static void ClearAll()
    {
        // Only debug builds wipe everything; release builds ignore the call. Neither kind of build
        // sets the dirty flag or saves here.
        if(Debug.isDebugBuild){
        PlayerPrefs.DeleteAll();
        }
    }

    public static void Save(bool now = false)
    {
        // With now set, ForceFinish is called on the debouncer instead of Trigger. Either way the
        // flush itself happens in the callback built in Instance, and only if isDirty is set.
        if (now)
        {
            Instance.saveThrottled.ForceFinish();
        }
        else
        {
            Instance.saveThrottled.Trigger();
        }
    }
}
