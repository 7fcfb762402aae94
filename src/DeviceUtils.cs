/*
 * Static helpers that report on the device: display metrics read through Android JNI, screen
 * diagonal and the phone/tablet split built on it, network reachability, OS and model strings, a
 * platform code, a device ID and the advertising identifier. GetDisplayMetrics fills the static
 * metric properties once and remembers that it ran, even on failure; GetDPUnits calls it first and
 * then reads those properties. GetDeviceType rests on GetScreenSizeInch, and both return a
 * sentinel off Android and iOS.
 */
using UnityEngine;

public class DeviceUtils {
	public delegate void AdvertisingIdCallback (string advertisingId, bool trackingEnabled);

	/// <summary>
	/// These metric properties stay at 0 until GetDisplayMetrics has read them successfully.
	/// </summary>
	public static float Density { get; protected set; }
	public static int DensityDPI { get; protected set; }
	public static int HeightPixels { get; protected set; }
	public static int WidthPixels { get; protected set; }
	public static float ScaledDensity { get; protected set; }
	public static float XDPI { get; protected set; }
	public static float YDPI { get; protected set; }

	/// <summary>
	/// Diagonal in inches at or below which GetDeviceType reports a phone.
	/// </summary>
	public static float maxPhoneSize = 6F;
	protected static bool checkedDisplayMetrics = false;
	
	public enum DeviceType {
		unavailable = -1,
		phone = 0,
		tablet = 1,
	}

	public enum NetworkConnectionType {
		no_internet = 0,
		mobile_internet = 1,
		wifi = 2,
	}

    public static void GetDisplayMetrics () {
		// The flag is set after the try even when reading failed, so later calls never retry and a
		// failure leaves the properties at their defaults.
		if (checkedDisplayMetrics) { return; }
        try {
			// Walks UnityPlayer.currentActivity to its window manager and then to the default
			// display, which writes into the DisplayMetrics object passed to getMetrics.
			AndroidJavaClass activityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject metrics = new AndroidJavaObject("android.util.DisplayMetrics");

			// Get current activity object
			AndroidJavaObject activity = activityClass.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaObject windowManager = activity.Call<AndroidJavaObject>("getWindowManager");

			// Get display object and ask it to set it's metrics on our instance
			// of android.util.DisplayMetrics
			AndroidJavaObject display = windowManager.Call<AndroidJavaObject>("getDefaultDisplay");
			display.Call("getMetrics", metrics);

			// Get the metrics as properties
			Density = metrics.Get<float>("density");
			DensityDPI = metrics.Get<int>("densityDpi");
			HeightPixels = metrics.Get<int>("heightPixels");
			WidthPixels = metrics.Get<int>("widthPixels");
			ScaledDensity = metrics.Get<float>("scaledDensity");
			XDPI = metrics.Get<float>("xdpi");
			YDPI = metrics.Get<float>("ydpi");
        } catch (System.Exception e) {
			Logger.Info("Failed to load android metrics");
			Debug.LogException(e);
		}

		checkedDisplayMetrics = true;
    }

	public static float GetScreenSizeInch() {
		if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer) {
			Logger.Info("DeviceUtils - not on android or iOS");
			return -1F;
		}
		
		// Example: 1080x1920 at 440 dpi gives a diagonal of about 2203 pixels, so about 5.0
		// inches; if Screen.dpi is 0 the float division gives infinity, which GetDeviceType counts
		// as a tablet.
		float diag = Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height);
		float sizeInch = diag / Screen.dpi;
		return sizeInch;
	}
	
	public static DeviceType GetDeviceType () {
		// Repeats the platform check so the -1 from GetScreenSizeInch never reaches the size
		// comparison.
		if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer) {
			return DeviceType.unavailable;
		}
		
		DeviceType type;
		float sizeInch = GetScreenSizeInch();
		// The boundary is inclusive: exactly 6 inches counts as a phone.
		if (sizeInch <= DeviceUtils.maxPhoneSize) {
			type = DeviceType.phone;
		} else {
			type = DeviceType.tablet;
		}

		return type;
	}

	public static NetworkConnectionType GetNetworkConnectionType () {
		// Any reachability value not listed falls through to no_internet.
		switch (Application.internetReachability) {
			case NetworkReachability.NotReachable:
				return NetworkConnectionType.no_internet;
			case NetworkReachability.ReachableViaLocalAreaNetwork:
				return NetworkConnectionType.wifi;
			case NetworkReachability.ReachableViaCarrierDataNetwork:
				return NetworkConnectionType.mobile_internet;
			default:
				return NetworkConnectionType.no_internet;
		}
	}

	public static string GetOS () {
		return SystemInfo.operatingSystem;
	}

	public static System.Version GetOSVersion () {
		System.Version version = null;

		try {
			// Reads android.os.Build.VERSION.RELEASE through raw JNI; System.Version needs at
			// least major.minor, so a bare "9" throws, is logged in the catch, and null is
			// returned.
			System.IntPtr clazz = AndroidJNI.FindClass ("android/os/Build$VERSION");
			System.IntPtr fieldID = AndroidJNI.GetStaticFieldID (clazz, "RELEASE", "Ljava/lang/String;");
			string result = AndroidJNI.GetStaticStringField(clazz, fieldID);
			if (result != null) {
				return new System.Version(result);
			}
		} catch (System.Exception e) {
			Debug.LogWarning("Could not get os version on Android! " + e.Message);
		}

		return version;
	}

	/// <summary>
	/// Takes the first space-separated token of the OS string that holds a digit and a dot, e.g.
	/// "8.10.130" from "Android OS 8.10.130 / API-27". A token that fails to parse is logged and
	/// the next one is tried.
	/// </summary>
	protected static bool TryParseOSVersion (out System.Version version) {
		version = null;
		string osStr = GetOS();
		string[] possibleVersionStrings = osStr.Split(new string[]{" "}, System.StringSplitOptions.RemoveEmptyEntries);
		foreach (string stringOption in possibleVersionStrings) {
			System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(stringOption, "\\d");
			if (!match.Success || !stringOption.Contains(".")) {
				continue;
			}

			// Ex: 8.10.130
			try {
				string subString = stringOption;
				version = new System.Version(subString);
				return true;
			} catch (System.Exception e) {
				Logger.Warn("Could not parse " + stringOption + " as version string! " + e.Message);
			}
		}

		return false;
	}

	public static string GetDeviceModel () {
		return SystemInfo.deviceModel;
	}
	
	/// <summary>
	/// OSXEditor shares the android code, so runs in the macOS editor report as Android.
	/// </summary>
	public static string GetPlatformCode () {
		switch (Application.platform) {
			case RuntimePlatform.Android:
			case RuntimePlatform.OSXEditor: return "android";
			 case RuntimePlatform.IPhonePlayer: return "iphone";
			 case RuntimePlatform.tvOS: return "tvos";
			 case RuntimePlatform.WebGLPlayer: return "webgl";
			default: return "unknown";
		}
	}

	public static int GetDPUnits () {
		DeviceUtils.GetDisplayMetrics();
		// A zero density means the metrics were never read or the read failed; the method then
		// logs and returns 0.
		if (DeviceUtils.DensityDPI != 0) {
			// Converts the shorter screen side to density-independent pixels at the 160-dpi
			// baseline: 1080 px at 480 dpi gives 1080*160/480 = 360.
			return Mathf.RoundToInt ((float)Mathf.Min(WidthPixels, HeightPixels) * 160.0F / (float)DensityDPI);
		} else {
			Logger.Info("Could not compute DP units, density is 0");
		}

		return 0;
	}

	public static void LogScreenMetrics () {
	}
	
	public static string GetDeviceID () {
		// Debug builds prefix the identifier with a readable name, using the model when the device
		// name contains "unknown"; release builds return the identifier alone.
		if (Debug.isDebugBuild) {
			if (SystemInfo.deviceName.Contains("unknown")) {
				return SystemInfo.deviceModel + "|" + MHDeviceID.deviceUniqueIdentifier;
			} else {
				return SystemInfo.deviceName + "|" + MHDeviceID.deviceUniqueIdentifier;
			}
		} else {
			return MHDeviceID.deviceUniqueIdentifier;
		}
	}

	public static RuntimePlatform[] GetAllSupportedPlatforms () {
		return new RuntimePlatform[]{RuntimePlatform.Android, RuntimePlatform.IPhonePlayer};
	}

	/// <summary>
	/// Returns what Unity's request returns. On an error it only logs and the callback is not
	/// called; a null callback is skipped.
	/// </summary>
	public static bool GetAdvertisingIdentifierAsync (AdvertisingIdCallback callback) {
		return Application.RequestAdvertisingIdentifierAsync(
			delegate(string advertisingId, bool trackingEnabled, string error)
			{
				if (string.IsNullOrEmpty(error)) {
					if (callback != null) {
						callback(advertisingId, trackingEnabled);
					}
				} else {
					Logger.Error("RequestAdvertisingIdentifierAsync error: " + error);
				}
			}
		);
	}
}
