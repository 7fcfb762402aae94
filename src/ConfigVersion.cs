/*
 * Stores an app version as major, minor and a build string, and turns it into text, a
 * System.Version or an integer. The build string and a commit text are set only through methods
 * that call RejectChange first.
 */
using UnityEngine;
using UnityEngine.Events;
using System;

public class ConfigVersion : ConfigBase {

    [SerializeField]
	protected int major;
    [SerializeField]
	protected int minor;
    [SerializeField]
    [HideInInspector]
	private string build = "local";
    [SerializeField]
    protected int android_bundle_version_code;

    [SerializeField]
    [HideInInspector]
    protected string bundle_version_debug = "local";


	public int Major {
		get {
			return major;
		}
		set {
			RejectChange();
			major = value;
		}
	}

    public int Minor {
		get {
			return minor;
		}
		set {
			RejectChange();
			minor = value;
		}
	}

	public int Android_bundle_version_code {
		get {
			return android_bundle_version_code;
		}
		set {
			RejectChange();
			android_bundle_version_code = value;
		}
	}

	/// <summary>
	/// With major 2, minor 5 and the default build local, this returns 2.5.local.
	/// </summary>
	public string GetFullVersion()
	{
		return major.ToString()+'.'+minor.ToString()+"."+build;
	}

    /// <summary>
    /// System.Version rejects a non-numeric part such as local. A debug build then falls back to
    /// major.minor.1000, while any other build throws a UnityException carrying the parse message.
    /// </summary>
    public Version GetFullVersionParsed()
    {
        try
        {
            return new Version(GetFullVersion());
        }
        catch (Exception ex)
        {            
            if (Debug.isDebugBuild)
            {
                return new Version(major, minor, 1000);
            }

            throw new UnityException("App version could not be parsed! " + ex.Message);
        }
    }

    /// <summary>
    /// Drops the dots and parses the rest, so 2.5.37 becomes 2537. If the result is not a valid
    /// int, as with 2.5.local or an overlong number, TryParse fails and 0 is returned.
    /// </summary>
    public int GetIntVersion()
    {
        int ver = 0;
        
        int.TryParse(GetFullVersion().Replace(".", string.Empty), out ver);
        return ver;
    }

    public void SetBuildVersion(string version) {
        RejectChange();
        build = version;
    }

    public void SetLastCommit(string text) {
        RejectChange();
        bundle_version_debug = text; //store version in hidden variable
    }

    public string GetLastCommit() {
        return bundle_version_debug;
    }

}
