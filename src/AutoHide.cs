/*
 * Deactivates its own GameObject afterSeconds after Start, using a coroutine wait.
 */
using UnityEngine;
using System.Collections;

public class AutoHide : MonoBehaviour {

	public float afterSeconds = 5f;

	void Start () {
		StartCoroutine (DeactivateAfterSeconds(afterSeconds));
	}
	
	IEnumerator DeactivateAfterSeconds(float sec)
	{
		yield return new WaitForSeconds(sec);
		gameObject.SetActive(false);
	}
}
