/*
 * Empty MonoBehaviour: its Start and Update methods are defined but do nothing.
 */
using UnityEngine;
using Jalbelio;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Framework.PersistentConnection;
using Jalbelio.LostConnection;
using Jalbelio.Modals;

public class DebugLostConnectionModal : MonoBehaviour
{
	void Start()
	{
	}
	
	void Update()
	{
		
	}
}
