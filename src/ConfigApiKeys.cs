/*
 * Holds per-project service keys and identifiers as serialized strings on a ScriptableObject
 * asset, each starting empty. Each public property reads its backing field directly. Each setter
 * first calls RejectChange from ConfigBase, so edits succeed in the editor outside play mode but
 * throw once the game is running. Loggly is the one exception: its setter runs the same check but
 * never stores the value.
 */
using UnityEngine;

public class ConfigApiKeys : ConfigBase 
{
	/// <summary>
	/// Because of these empty defaults, a key never filled in on the asset reads back as an empty
	/// string, not null.
	/// </summary>
	[SerializeField] protected string bugsnag_api 				= string.Empty;
	[SerializeField] protected string grow_mobile_key 			= string.Empty;
	[SerializeField] protected string grow_mobile_secret 		= string.Empty;
	[SerializeField] protected string mobile_app_track_advertiser_id = string.Empty;
	[SerializeField] protected string mobile_app_track_conversion_key = string.Empty;
	[SerializeField] protected string google_analytics_code 	= string.Empty;
	[SerializeField] protected string app_lovin_sdk_key 		= string.Empty;
	[SerializeField] protected string loggly 					= string.Empty;
	[SerializeField] protected string gpgs_app_id 				= string.Empty;
	[SerializeField] protected string tune_advertiser_id 		= string.Empty;
	[SerializeField] protected string tune_conversion_key 		= string.Empty;
	[SerializeField] protected string apps_flyer_key 			= string.Empty;
	
	public string Bugsnag_api
	{ 
		get
		{
			return bugsnag_api;
		}
		set
		{	
			// The check comes before the assignment, so a rejected runtime write leaves the stored
			// key unchanged.
			RejectChange();
			
			bugsnag_api = value;
		}
	}
	
	public string Grow_mobile_key
	{ 
		get
		{
			return grow_mobile_key;
		}
		set
		{	
			RejectChange();
			
			grow_mobile_key = value;
		}
	}
	
	public string Grow_mobile_secret
	{ 
		get
		{
			return grow_mobile_secret;
		}
		set
		{	
			RejectChange();
			
			grow_mobile_secret = value;
		}
	}
	
	public string Mobile_app_track_advertiser_id
	{ 
		get
		{
			return mobile_app_track_advertiser_id;
		}
		set
		{	
			RejectChange();
			
			mobile_app_track_advertiser_id = value;
		}
	}
	
	public string Mobile_app_track_conversion_key
	{ 
		get
		{
			return mobile_app_track_conversion_key;
		}
		set
		{	
			RejectChange();
			
			mobile_app_track_conversion_key = value;
		}
	}
	
	public string Google_analytics_code
	{ 
		get
		{
			return google_analytics_code;
		}
		set
		{	
			RejectChange();
			
			google_analytics_code = value;
		}
	}
	
	public string App_lovin_sdk_key
	{ 
		get
		{
			return app_lovin_sdk_key;
		}
		set
		{	
			RejectChange();
			
			app_lovin_sdk_key = value;
		}
	}
	
	public string Loggly
	{ 
		get
		{
			return loggly;
		}
		set
		{	
			// Outside play mode the call returns normally and the incoming value is discarded, so
			// this field changes only through the serialized asset data.
			RejectChange();
			//Don't set loggly
		}
	}
	
	public string Gpgs_app_id
	{ 
		get
		{
			return gpgs_app_id;
		}
		set
		{	
			RejectChange();
			
			gpgs_app_id = value;
		}
	}
	
	public string Tune_advertiser_id
	{ 
		get
		{
			return tune_advertiser_id;
		}
		set
		{	
			RejectChange();
			
			tune_advertiser_id = value;
		}
	}
	
	public string Tune_conversion_key
	{ 
		get
		{
			return tune_conversion_key;
		}
		set
		{	
			RejectChange();
			
			tune_conversion_key = value;
		}
	}
	
	public string Apps_flyer_key
	{ 
		get
		{
			return apps_flyer_key;
		}
		set
		{	
			RejectChange();
			
			apps_flyer_key = value;
		}
	}
}
