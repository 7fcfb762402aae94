/*
 * Holds a project's URL settings. The CDN and logging values are its own serialized fields, while
 * three base URLs are read through from a separate ConfigBaseUrls asset that is loaded on demand.
 */
using UnityEngine;
using UnityEngine.Events;
using System;

public class ConfigUrls : ConfigBase {

    [SerializeField]
    protected string cdn_base = String.Empty;

    public string Cdn_base {
        get {
            return cdn_base;
        }
        set {
            RejectChange();
            cdn_base = value;
        }
    }

    [SerializeField]
	protected string nagging_cdn_path = string.Empty;

	
	public string Nagging_cdn_path {
		get {
			return nagging_cdn_path;
		}
		set {
			RejectChange();
			nagging_cdn_path = value;
		}
	}

    ConfigBaseUrls _configBaseUrls;
    /// <summary>
    /// Loads the asset named ConfigBaseUrls on first read. If it is absent, the field stays null,
    /// each later read tries the load again, and the three base URL getters below throw
    /// NullReferenceException. Assigning replaces the cached asset without calling RejectChange.
    /// </summary>
    public ConfigBaseUrls configBaseUrls
    {
        get
        {
            if(_configBaseUrls == null)
                _configBaseUrls = Resources.Load("ConfigBaseUrls") as ConfigBaseUrls;
            return _configBaseUrls;
        }
        set
        {
            _configBaseUrls = value;
        }
    }

    /// <summary>
    /// The setter ignores the value, so these three properties can change only through the
    /// ConfigBaseUrls asset.
    /// </summary>
    public string Mhanalytics_base
    {
        get
        {
            return configBaseUrls.Mhanalytics_base;
        }
        set
        {

        }
    }

    public string Xpromo_base
    {
        get
        {
            return configBaseUrls.Xpromo_base;
        }
        set
        {

        }
    }

    public string Mhapi_base
    {
        get
        {
            return configBaseUrls.Mhapi_base;
        }
        set
        {

        }
    }

    [SerializeField]
    protected string loggly_errors = "";


    public string Loggly_errors {
        get {
            return loggly_errors;
        }
        set {
            RejectChange();
            loggly_errors = value;
        }
    }



}
