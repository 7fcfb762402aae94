/*
 * ScriptableObject base that rejects setter writes during play and writes log lines only in debug
 * builds.
 */
using UnityEngine;

public class ConfigBase : ScriptableObject 
{
	protected void RejectChange()
	{
		if (Application.isPlaying)
		{
			throw new UnityException("Cannot modify values at runtime");
		}
	}
	
	public void LogJson()
	{
	}
	
	protected void Log<T>(params T[] some)
	{		
		Log(GetType().Name, some);
	}
	
	protected void Log<T>(string what, params T[] some)
	{
		if (!Debug.isDebugBuild)
            return;
            
        // With Time.time 1.5, what "ConfigMain" and entries 3 and 4, the line reads "1.5:
        // ConfigMain <3><4>"; with no entries it ends in a trailing space.
        string result = Time.time + ": " + what + " ";
		foreach (var entry in some)
		{
			result += "<" + entry.ToString() + ">";
		}
		
		Logger.Info(result);
	}
}
