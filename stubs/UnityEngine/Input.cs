// Stand-in for Unity's input and device information: Input (keys pressed by the player's `key`
// command for one frame; no mouse or touches unless a caller sets them), Touch, KeyCode, the
// device's SystemInfo, Display, QualitySettings and the Screen's orientation and sleep setting.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Key state is one frame number per key: PressKey stores the next frame, GetKeyDown is true on
    /// that frame and GetKeyUp on the frame after.
    /// </summary>
    public enum KeyCode
    {
        None = 0, Tab = 9, Return = 13, Escape = 27, Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        RightAlt = 307, LeftAlt = 308, Mouse0 = 323, Mouse1, Mouse2,
        JoystickButton0 = 330, JoystickButton14 = 344, JoystickButton15 = 345
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private static readonly Dictionary<KeyCode, int> pressed = new Dictionary<KeyCode, int>();
        private static readonly List<Touch> touchList = new List<Touch>();
        static Input() { StandIn.Engine.ResetHooks += () => { pressed.Clear(); touchList.Clear(); }; }
        public static Vector3 mousePosition { get; set; }
        public static bool multiTouchEnabled { get; set; } = true;
        public static Touch[] touches => touchList.ToArray();
        public static Touch GetTouch(int index) => touchList[index];

        /// <summary>Presses the key for the next frame (down and held), released the frame after (up).</summary>
        public static void PressKey(KeyCode key) => pressed[key] = Time.frameCount + 1;
        public static bool GetKeyDown(KeyCode key) => pressed.TryGetValue(key, out var f) && f == Time.frameCount;
        /// <summary>
        /// True only on the press frame, unlike Unity, where GetKey stays true on every frame the
        /// key is held down.
        /// </summary>
        public static bool GetKey(KeyCode key) => GetKeyDown(key);
        public static bool GetKeyUp(KeyCode key) => pressed.TryGetValue(key, out var f) && f + 1 == Time.frameCount;
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Fixed model name, unlike Unity, which reports the device's own.
        /// </summary>
        public static string deviceModel => "StandIn Device";
        public static string deviceName => System.Environment.MachineName;
        public static string operatingSystem => System.Runtime.InteropServices.RuntimeInformation.OSDescription;
        public static string deviceUniqueIdentifier => "standin-" + System.Environment.MachineName;
    }

    public class Display
    {
        public static Display[] displays { get; } = { new Display() };
        public int renderingWidth => Screen.width;
        public int renderingHeight => Screen.height;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
    }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static partial class Screen
    {
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }
}
