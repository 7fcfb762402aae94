// extended JSON structure for nagging
public struct NaggingCDNJsonStruct
{
	public string LatestAppVersion
	{ 
		get { return latestVersion; }    // get method
		set { latestVersion = value;}    // set method
	}

	public int SessionCountAvailable
	{ 
		get { return availableSessionCount; }    // get method
		set { availableSessionCount = value;}    // set method
	}

	public bool IsEnabled
	{ 
		get { return isEnabled; }    // get method
		set { isEnabled = value;}    // set method
	}

	/// <summary>
	/// Read-only; set only by the constructor at creation time and zero for a default struct.
	/// </summary>
	public int TimeStamp
	{ 
		get { return timestamp; }
	}
	
	private string latestVersion; 
	private int timestamp; 
	private int availableSessionCount; 
	private bool isEnabled;

	public NaggingCDNJsonStruct(string version, int sessionCount, bool enabled)
	{
		latestVersion = version;
		availableSessionCount = sessionCount;
		isEnabled = enabled;
		// A default struct made without this constructor has a null version, zero counts and is
		// disabled.
		timestamp = DateTimeUtil.GetUnixTimestamp();
	}
}
