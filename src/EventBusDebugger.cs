/*
 * Tracks a per-bus nesting depth around listener dispatch, but only while enabled is true.
 * StartCallListeners increments and FinishCallListeners decrements the depth for the named bus,
 * which is created at zero the first time it is seen. Both then call Log. Outside debug builds,
 * Log reports an error and returns; otherwise it turns the Unity profiler on.
 */
using System.Collections.Generic;
using Jalbelio.DebugMenu;
using System.Linq.Expressions;
using System.IO;
using Jalbelio.Events;

public class EventBusDebugger
{
	private static EventBusDebugger badSingleton;
	public bool generateChromeJSON = false;
	/// <summary>
	/// Depth per bus name; a Finish without a matching Start takes it below zero.
	/// </summary>
	private Dictionary<string,int> busCurrentIndent = new Dictionary<string, int>();
	private string fileName ;
	public bool enabled = false;
	
	/// <summary>
	/// First access creates a "Builds/chromeTracing" directory two levels above the data path, then
	/// the single instance.
	/// </summary>
	public static EventBusDebugger BadSingleton {
		get{
			if(badSingleton == null) {
				Directory.CreateDirectory(UnityEngine.Application.dataPath + "/../../Builds/chromeTracing");
				badSingleton = new EventBusDebugger();
			}
			
			return badSingleton;
		}
	}
	
	public void StartCallListeners(string busName, GameEvent ev, int consumersCountToCall)
	{
		if(!enabled){return;}
		checkBusName(busName);
		busCurrentIndent[busName]++;
		Log(busName, ev, "START");
	}
	
	public void FinishCallListeners(string busName, GameEvent ev, int consumersCalled)
	{
		if(!enabled){return;}
		checkBusName(busName);
		busCurrentIndent[busName]--;
		Log(busName, ev, "END");
	}
	
	private void checkBusName(string busName)
	{
		if(!busCurrentIndent.ContainsKey(busName))
		{
			busCurrentIndent[busName] = 0;
		}
	}
	
	private void Log(string busName, GameEvent ev, string prefix)
	{
		if(!UnityEngine.Debug.isDebugBuild)
		{
			Logger.Error("Forgot EventBusDebugger on release build!");
			return;
		}
		UnityEngine.Profiling.Profiler.enabled = true;
	}
}
