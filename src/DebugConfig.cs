/*
 * MonoBehaviour whose Start and Update are empty, so it does nothing at runtime.
 */
using UnityEngine;
using UnityEngine.UI;

using Jalbelio.Framework;
using Jalbelio.Events;
using static Jalbelio.Events.DebugChannel;

public class DebugConfig : MonoBehaviour {

	void Start () {

	}

	void Update () {
		
	}
}
