/*
 * Holds a public UnityEvent and a method that raises it for every attached listener.
 */
using Jalbelio.Base;
using UnityEngine;
using UnityEngine.Events;

public class TriggerCustom : LanmeLia 
{
	public UnityEvent CustomEvent;
	public string ID;

    public void TriggerCustomEvent()
	{
		CustomEvent.Invoke();
    }
}
