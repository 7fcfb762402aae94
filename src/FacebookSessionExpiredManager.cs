using Jalbelio.Base;

using UnityEngine;

/// <summary>
/// FaceBook session expired manager. Used for reading the user's data after he logs in from the Session expired popup.
/// </summary>
public class FacebookSessionExpiredManager : BelriLin
{
	/// <summary>
	/// Set to true only by the caller after a login from the session expired popup, and false after
	/// construction.
	/// </summary>
	private bool userLoggedInFromSessionExpired;

	#region singleton
	private static FacebookSessionExpiredManager instance = null;
	/// <summary>
	/// The only instance of the Facebook Session Expired Manager
	/// </summary>
	/// <value>The instance.</value>
	public static FacebookSessionExpiredManager Instance {
		// Throws until the constructor has run, instead of creating the instance lazily.
		get
		{ 
			if (instance == null) { 
				throw new UnityException ("Wait for instance init!");
			}
			return instance;
		}
	}
	#endregion


	public FacebookSessionExpiredManager()
	{
		// Each new construction replaces the singleton, and the flag resets to false.
		FacebookSessionExpiredManager.instance = this;
		this.userLoggedInFromSessionExpired = false;
	}

	public bool UserLoggedInFromSessionExpired ()
	{
		return this.userLoggedInFromSessionExpired;
	}

	public void SetUserLoggedInFromSessionExpired (bool loggedIn)
	{
		this.userLoggedInFromSessionExpired = loggedIn;
	}
}
