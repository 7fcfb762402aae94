/*
 * Holds the main per-build project settings as a ScriptableObject: project and platform identity,
 * analytics, app naming, leaderboard, scripting symbols, remote console port, Facebook and Unity
 * Cloud values. Serialized fields are exposed through properties whose setters call RejectChange,
 * so they throw while the game is running; the three public fields at the top skip that guard. Two
 * helpers derive values instead of returning stored fields: one reads the Facebook SDK settings
 * and one builds a lowercase project-platform key.
 */
using Facebook.Unity.Settings;
using UnityEngine;

public class ConfigMain : ConfigBase 
{
	/// <summary>
	/// These public fields can be assigned directly at runtime, unlike the guarded properties
	/// below.
	/// </summary>
	public ConfigManager.ConfigBundles configBundle;
	
	public ProjectList.ProjectCode projectCode;	
	public RuntimePlatform projectUnityPlatform;
	
	/// <summary>
	/// Without initializers, these two start at 0 and false on a new asset.
	/// </summary>
	[SerializeField] protected int 		android_minimum_dp;
	[SerializeField] protected bool 	ga_advertiser_id_support;
	[SerializeField] protected int 		mhanalytics_send_interval 	= 30;
	[SerializeField] protected string 	mhanalytics_code 			= "dev";
	[SerializeField] protected int 		default_screen_to_start 	= -1;
	[SerializeField] protected string 	app_name 					= "Solitaire";
	[SerializeField] protected string 	bundle_identifier 			= string.Empty;
	[SerializeField] protected string 	leaderboard_game 			= "editor";
	[SerializeField] protected string 	cil_game_id 				= string.Empty;
	[SerializeField] protected string 	unity_scripting_symbols 	= string.Empty;
	[SerializeField] protected int 		console_pro_remote_server_port = 51000;
	[SerializeField] protected string 	facebook_app_id 			= string.Empty;
	[SerializeField] protected string 	mhanalytics_type 			= string.Empty;
	[SerializeField] protected Color 	notification_color			= Color.white;
	[SerializeField] protected string 	unityCloudProjectID 		= string.Empty;
	[SerializeField] protected string 	unityCloudProjectName 		= string.Empty;
	
	public int Mhanalytics_send_interval
	{ 
		get
		{
			return mhanalytics_send_interval;
		}
		set
		{	
			// As in every setter here, the guard runs before the store, so a runtime attempt
			// throws and leaves the serialized value intact.
			RejectChange();
			
			mhanalytics_send_interval = value;
		}
	}
	
	public string Mhanalytics_code
	{ 
		get
		{
			return mhanalytics_code;
		}
		set
		{	
			RejectChange();
			
			mhanalytics_code = value;
		}
	}
	
	public int Default_screen_to_start
	{ 
		get
		{
			return default_screen_to_start;
		}
		set
		{	
			RejectChange();
			
			default_screen_to_start = value;
		}
	}
	
	public string App_name
	{ 
		get
		{
			return app_name;
		}
		set
		{	
			RejectChange();
			
			app_name = value;
		}
	}
	
	public string Bundle_identifier
	{ 
		get
		{
			return bundle_identifier;
		}
		set
		{	
			RejectChange();
			
			bundle_identifier = value;
		}
	}

	public string Leaderboard_game
	{ 
		get
		{
			return leaderboard_game;
		}
		set
		{	
			RejectChange();
			
			leaderboard_game = value;
		}
	}
	
	public string CIL_game_id
	{
		get
		{
			return cil_game_id;
		}
		set
		{	
			RejectChange();
			
			cil_game_id = value;
		}
	}
	
	public string Unity_scripting_symbols
	{
		get
		{
			return unity_scripting_symbols;
		}
		set
		{	
			RejectChange();
			
			unity_scripting_symbols = value;
		}
	}
	
	public int Console_pro_remote_server_port
	{
		get
		{
			return console_pro_remote_server_port;
		}
		set
		{	
			RejectChange();
			
			console_pro_remote_server_port = value;
		}
	}
	
	public int Android_minimum_dp
	{
		get
		{
			return android_minimum_dp;
		}
		set
		{	
			RejectChange();
			
			android_minimum_dp = value;
		}
	}

	public string Facebook_app_id
	{
		get
		{
			return facebook_app_id;
		}
		set
		{	
			RejectChange();
			
			facebook_app_id = value;
		}
	}

	public string GetFacebookId ()
	{
		// Reads the Facebook SDK settings rather than the facebook_app_id field above, so the two
		// values can differ.
		return FacebookSettings.AppId;
	}

	public string GetProjectAndPlatform ()
	{
		// Both enum values format by name before the whole string is lowercased; a projectCode
		// printing as "Abc" with RuntimePlatform.Android yields "abc_android".
		return (projectCode + "_" + projectUnityPlatform).ToLower();
	}
	
	public bool GA_advertiser_id_support
	{
		get
		{
			return ga_advertiser_id_support;
		}
		set
		{	
			RejectChange();
			
			ga_advertiser_id_support = value;
		}
	}
	
	public string Mhanalytics_type
	{
		get
		{
			return mhanalytics_type;
		}
		set
		{	
			RejectChange();
			
			mhanalytics_type = value;
		}
	}
	
	public Color Notification_color
	{
		get
		{
			return notification_color;
		}
		set
		{	
			RejectChange();
			
			notification_color = value;
		}
	}
	
	public string UnityCloudProjectID
	{
		get
		{
			return unityCloudProjectID;
		}
		set
		{	
			RejectChange();
			
			unityCloudProjectID = value;
		}
	}
	
	public string UnityCloudProjectName
	{
		get
		{
			return unityCloudProjectName;
		}
		set
		{	
			RejectChange();
			
			unityCloudProjectName = value;
		}
	}
	
	/// <summary>
	/// Read-only and hard-coded: it has no backing field or setter, so the asset cannot change it.
	/// </summary>
	public string UnityCloudOrganizationId
	{
		get
		{
			return "jalbelio";
		}
	}
}
