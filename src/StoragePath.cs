using UnityEngine;

/// <summary>
/// The folders the game stores its files in, for the code that runs on worker threads too.
/// </summary>
public static class StoragePath
{
	public static string persistentDataPath
	{
		get { return Application.persistentDataPath; }
	}

	public static string dataPath
	{
		get { return Application.dataPath; }
	}
}
