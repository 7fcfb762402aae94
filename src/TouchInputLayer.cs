/*
 * Logs an info message for each pointer click it receives.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Jalbelio.Events;

public class TouchInputLayer : MonoBehaviour, IPointerClickHandler
{
	public void OnPointerClick (PointerEventData e)
	{
		Logger.Info ("TouchInputLayer: Click processed");
	}
}
