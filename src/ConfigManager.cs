/*
 * Gives static, lazily cached access to the project's config assets (ConfigMain, ConfigApiKeys,
 * ConfigUrls, ConfigStore, ConfigVersion). Each one is loaded by name through Resources.Load on
 * its first read and kept in a static field for later reads. A getter throws a UnityException,
 * rather than returning null, when its asset is missing or has another type. The class also holds
 * the list of project bundles, path templates for per-project config folders and third-party
 * files, and copies values from the loaded configs into a GoogleAnalyticsV4 component.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using Jalbelio.Base;

/// <summary>
/// This class is useful for getting references to config objects.
/// </summary>
public class ConfigManager : BelriLin {

    /// <summary>
    /// Members marked Obsolete with error set to true stay in the enum, but any code that names
    /// them fails to compile, so only the remaining bundles can be chosen.
    /// </summary>
    public enum ConfigBundles {
		DEV_CHA1, CHA1_AND, CHA1_IOS,
		CAT1_AND, CAT1_IOS, DEV_CAT1,
		[Obsolete("VER1 no longer supported", true)]
		DEV_VER1,
		[Obsolete("VER1 no longer supported", true)]
		VER1_AND,
		[Obsolete("VER1 no longer supported", true)]
		VER1_IOS,
		CAT1_OSTV,
		[Obsolete("ZEN1 no longer supported", true)]
		DEV_ZEN1,
		[Obsolete("ZEN1 no longer supported", true)]
		ZEN1_AND,
		[Obsolete("ZEN1 no longer supported", true)]
		ZEN1_IOS,
		DEV_CHA1_IOS,
		DEV_CAT1_IOS,
		DEV_CAT1_OSTV,
		[Obsolete("ZEN1 no longer supported", true)]
		DEV_ZEN1_WEB,
		[Obsolete("ZEN1 no longer supported", true)]
		ZEN1_WEB,
		DEV_DLS1,
		DEV_DLS1_IOS,
		DLS1_AND,
		DLS1_IOS,
		[Obsolete("ZEN1 no longer supported", true)]
		DEV_ZEN1_IOS,
		DEV_TOW1,
		DEV_TOW1_IOS,
		TOW1_AND,
		TOW1_IOS,
		[Obsolete("SIM1 no longer supported", true)]
		DEV_SIM1,
		[Obsolete("SIM1 no longer supported", true)]
		DEV_SIM1_IOS,
		[Obsolete("SIM1 no longer supported", true)]
		SIM1_AND,
		[Obsolete("SIM1 no longer supported", true)]
		SIM1_IOS,
		DEV_BIS1,
		DEV_BIS1_IOS,
		BIS1_AND,
		BIS1_IOS
	};

    /// <summary>
    /// Static and writable, so any code may replace the default bundle at run time; it starts as
    /// DEV_CHA1.
    /// </summary>
    public static ConfigBundles defaultProject = ConfigBundles.DEV_CHA1; //global default - we want DEV projects

    /// <summary>
    /// Member names double as the asset names passed to Resources.Load in the getters below, so
    /// renaming a member means renaming its asset too.
    /// </summary>
    public enum Configs { ConfigMain, ConfigApiKeys, ConfigUrls, ConfigStore };
    public enum ProjectSettings { ProjectSettings };

    /// <summary>
    /// Unity makes assets in any folder named Resources loadable by name, which is what the
    /// Resources.Load calls in the getters rely on.
    /// </summary>
    protected static string ConfigsCurrentPath = "Assets/Config/Resources";
    

    /// <summary>
    /// Each template carries one {0} placeholder and must be formatted before it can be used as a
    /// path.
    /// </summary>
    protected static string ConfigsPaths = "Assets/FrameworkBuild/Configs/{0}";
    protected static string ConfigUrlsPaths = "Assets/FrameworkBuild/ConfigUrls/{0}";
    protected static string ProjectsSettingsCurrentPath = "ProjectSettings";
    protected static string ProjectSettingsPaths = "Assets/FrameworkBuild/ProjectSettings/{0}";

	/// <summary>
	/// Pairs a source file name and a target file name with a folder path and a flag.
	/// </summary>
	protected class MiscConfig
	{
		public string fromFileName;
		public string toFileName;
		public string path;
		public bool shouldSave;

		/// <summary>
		/// In the single-name form, the source and target names are the same string.
		/// </summary>
		public MiscConfig(string fileName, string path, bool shouldSave) {
			this.fromFileName = this.toFileName = fileName;
			this.path = path;
			this.shouldSave = shouldSave;
		}

		public MiscConfig(string fromFileName, string toFileName, string path, bool shouldSave) {
			this.fromFileName = fromFileName;
			this.toFileName = toFileName;
			this.path = path;
			this.shouldSave = shouldSave;
		}
	}

	/// <summary>
	/// The first entry keeps one name. The two Firebase entries map a name containing a {0}
	/// placeholder onto a fixed target name, so the placeholder must be filled before the source
	/// can be found.
	/// </summary>
	protected static List<MiscConfig> miscConfigsCurrentPaths = new List<MiscConfig>{
		new MiscConfig("AndroidManifest.xml", "Assets/Plugins/Android/OpenCoding", true),
		new MiscConfig("{0}_google-services.json", "google-services.json", "Assets/Firebase/Editor", false),
		new MiscConfig("{0}_GoogleService-Info.plist", "GoogleService-Info.plist", "Assets/Firebase/Editor", false)
	};

    protected static string miscConfigsDbPaths = "Assets/FrameworkBuild/3rdparty/{0}";

    /// <summary>
    /// Caches for the lazy getters; null means the asset has not been loaded yet.
    /// </summary>
    protected static ConfigMain configMain;
    protected static ConfigApiKeys configApiKeys;
    protected static ConfigUrls configUrls;
    protected static ConfigStore configStore;
    protected static ConfigVersion configVersion;

    protected static ConfigBundles? waitForRefreshAfterProject = null;

    // dumb pointer to subscription
    protected static UnityAction waitForRefreshAfterProjectCallback = null;

    /// <summary>
    /// The first read loads the asset named ConfigMain. The as cast yields null both when no such
    /// asset exists and when it has another type, and either case throws. Later reads return the
    /// cached object without touching Resources.
    /// </summary>
    public static ConfigMain ConfigMain {
		get{
			if (configMain == null) {
				configMain = Resources.Load(Configs.ConfigMain.ToString()) as ConfigMain;
                if (configMain == null)
                    throw new UnityException("Config "+Configs.ConfigMain.ToString()+" missing from build");
            }
			return configMain;
		}
	}

	public static ConfigApiKeys ConfigApiKeys {
		get{
			if (configApiKeys == null) {
                configApiKeys = Resources.Load(Configs.ConfigApiKeys.ToString()) as ConfigApiKeys;
                if (configApiKeys == null)
                    throw new UnityException("Config " + Configs.ConfigApiKeys.ToString() + " missing from build");
            }
				
			return configApiKeys;
		}
	}

    public static ConfigUrls ConfigUrls {
        get {
            if (configUrls == null) {
                configUrls = Resources.Load(Configs.ConfigUrls.ToString()) as ConfigUrls;
                if (configUrls == null)
                    throw new UnityException("Config " + Configs.ConfigUrls.ToString() + " missing from build");
            }

            return configUrls;
        }
    }
    
    public static ConfigStore ConfigStore {
        get {
            if (configStore == null) {
                configStore = Resources.Load(Configs.ConfigStore.ToString()) as ConfigStore;
                if (configStore == null)
                    throw new UnityException("Config " + Configs.ConfigStore.ToString() + " missing from build");
            }

            return configStore;
        }
    }

    public static ConfigVersion ConfigVersion {
        get {
            if (configVersion == null) {
                // Unlike the other getters, this one uses a literal name, because ConfigVersion
                // has no member in the Configs enum.
                configVersion = Resources.Load("ConfigVersion") as ConfigVersion;
                if (configVersion == null)
                    throw new UnityException("Config ConfigVersion missing from build");
            }
            return configVersion;
        }
    }

    /// <summary>
    /// Cuts Application.dataPath at its last slash and appends a slash. In the editor, dataPath
    /// ends in /Assets, so /work/game/Assets gives /work/game/.
    /// </summary>
    public static string GetAlraVexPath()
    {
        return Application.dataPath.Substring(0,Application.dataPath.LastIndexOf("/")) + "/";
    }

    public enum ConfigUrlsType { Staging, Live }
    
    /// <summary>
    /// Every value read here goes through the lazy getters. If ConfigApiKeys is missing, this
    /// throws before touching ga; if ConfigMain or ConfigVersion is missing, it throws after some
    /// fields of ga are already set.
    /// </summary>
    public static void LoadGoogleAnalyticsSettingsForCurrentProject(GoogleAnalyticsV4 ga) {
        if (ga == null)
            throw new UnityException("Cannot find Google Analytics in MHManagersTournament to set version,bundle and tracking code.");

        // The same tracking code goes to Android, iOS and other platforms.
        ga.androidTrackingCode = ConfigApiKeys.Google_analytics_code;
        ga.IOSTrackingCode     = ConfigApiKeys.Google_analytics_code;
        ga.otherTrackingCode   = ConfigApiKeys.Google_analytics_code;

        ga.productName         = ConfigMain.App_name;
        ga.bundleIdentifier    = ConfigMain.Bundle_identifier;
        // GetFullVersion gives major.minor.build, for example 1.4.local.
        ga.bundleVersion       = ConfigVersion.GetFullVersion();
        ga.sendLaunchEvent     = true;
        ga.dispatchPeriod      = 20;

        ga.enableAdId          = ConfigMain.GA_advertiser_id_support;

        Logger.Info("Setup google analytics ga  "+ConfigMain.Bundle_identifier+" v."+ ConfigVersion.GetFullVersion()+" code "+ConfigApiKeys.Google_analytics_code);
    }
}
