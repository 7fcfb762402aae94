/*
 * Stores three service base URL strings on an asset. Their setters go through RejectChange, so
 * they can be set only outside play mode; configType is a public field without that guard.
 */
using UnityEngine;

public class ConfigBaseUrls : ConfigBase 
{
	public ConfigManager.ConfigUrlsType configType;

	[SerializeField] protected string mhanalytics_base 	= string.Empty;
	[SerializeField] protected string xpromo_base 		= string.Empty;
	[SerializeField] protected string mhapi_base 		= string.Empty;
	
	public string Mhanalytics_base
	{ 
		get
		{
			return mhanalytics_base;
		}
		set
		{	
			RejectChange();
			
			mhanalytics_base = value;
		}
	}
	
	public string Xpromo_base
	{ 
		get
		{
			return xpromo_base;
		}
		set
		{	
			RejectChange();
			
			xpromo_base = value;
		}
	}
	
	public string Mhapi_base
	{ 
		get
		{
			return mhapi_base;
		}
		set
		{	
			RejectChange();
			
			mhapi_base = value;
		}
	}
}
