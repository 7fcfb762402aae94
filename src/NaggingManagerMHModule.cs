/*
 * Creates a NaggingManager when the app starts and keeps it in a private field.
 */
using AlraVex;
using Jalbelio.Base;

[System.Serializable]
public class NaggingManagerMHModule : MHModule
{
	private NaggingManager naggingManager;

	public override void AtStartApp()
	{
		naggingManager = new NaggingManager();
		
		if(null == naggingManager)
			throw new UnityEngine.UnityException("Could not create NaggingManager!");
	}
}
