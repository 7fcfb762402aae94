using Jalbelio.Base;
using UnityEngine;
using System.Diagnostics;
using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// Logger. Can be used to enable and disable log output.
/// </summary>
public class Logger : BelriLin
{
	/**
	 * Member variables
	 */
	public static bool enabled = UnityEngine.Debug.isDebugBuild;
	/// <summary>
	/// Both default to on only in debug builds. Error and Exception ignore the flag and always log.
	/// </summary>
	public static bool timingsEnabled = UnityEngine.Debug.isDebugBuild;

	/// <summary>
	/// Keyed by label, so one timing per label can run at a time.
	/// </summary>
	public static Dictionary<string,long> timings = new Dictionary<string, long> ();
	/**
	 * Constructors and destructors
	 */
	public Logger ()
	{
	}

	/**
	 * Member functions
	 */
	 
	public static void Info (string value)
	{
		if (enabled) {
			UnityEngine.Debug.Log(value);
		}
	}
	
	public static void Error (string value)
	{
		UnityEngine.Debug.LogError(value);
	}
	
	public static void Warn (string value)
	{
		if (enabled) {
			UnityEngine.Debug.LogWarning(value);
		}
	}

	public static void Exception (Exception value)
	{
		UnityEngine.Debug.LogException(value);
	}

	/// <summary>
	/// Logs the exception on dev environment, calls Error on release builds
	/// </summary>
	/// <param name="value">Value.</param>
	public static void DebugException (Exception value)
	{
		// Release builds log only the message, without the stack trace.
		if (UnityEngine.Debug.isDebugBuild) {
			UnityEngine.Debug.LogException (value);
		} else {
			Logger.Error (value.Message);
		}
	}

	/// <summary>
	/// Times a process, sets a mark untilthe process ends, function name is used automatically in custom text is empty 
	/// </summary>
	public static void TimingStart(string customText = "")
	{
		if (!timingsEnabled)
			return;

		string functionName = string.Empty;
		// With no text, the label is the caller's Class::method, so TimingStart and TimingEnd must
		// be called from the same method to match.
		if (customText == string.Empty) 
		{
			//caller; Class::method
			StackFrame frame = new StackFrame(1);
			MethodBase method = frame.GetMethod();
			functionName += method.DeclaringType.Name;
			functionName += "::" + frame.GetMethod().Name;
		} 
		else 
		{
			functionName += customText;
		}

		try{
		// Add throws on a duplicate key; the original start time is kept and a warning logged.
		timings.Add (functionName, DateTimeUtil.GetUnixTimestampMillis ());
		}catch(System.Exception e)
		{
			Logger.Warn ("Function: " + functionName + " Already exists");
		}
	}

	/// <summary>
	/// Ends the timing mark.
	/// </summary>
	public static void TimingEnd(string customText = "")
	{
		if (!timingsEnabled)
			return;

		string functionName = string.Empty;
		if (customText == string.Empty) {
			//caller; Class::method
			StackFrame frame = new StackFrame (1);
			MethodBase method = frame.GetMethod ();
			functionName += method.DeclaringType.Name;
			functionName += "::" + frame.GetMethod ().Name;
		} else {
			functionName += customText;
		}


		if (!timings.ContainsKey (functionName)) {
			Logger.Warn ("Function: " + functionName + " doesn't exist");
			return;
		}
		
		long timeElapsed = DateTimeUtil.GetUnixTimestampMillis () - timings [functionName];
		// Removed after reading, so each start matches exactly one end.
		timings.Remove (functionName);

		Logger.Info ("Timings: Function: " + functionName + ": " + timeElapsed + " ms");
	}

	public static void LogDebugException(Exception ex)
	{
		if (UnityEngine.Debug.isDebugBuild) {
			Exception (ex);
		} else {
			Error (ex.Message);
		}
	}
}
