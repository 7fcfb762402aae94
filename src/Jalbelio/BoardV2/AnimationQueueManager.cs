/*
 * A persistent MonoBehaviour singleton that runs callbacks later through coroutines. A callback
 * can run after one frame, or once a Transform has no children plus one more frame. The first
 * instance survives scene loads, and later ones destroy their own component in Awake. Instance is
 * null until an Awake has run.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;

namespace Jalbelio.BoardV2
{
	/// <summary>
	/// Animation queue manager.
	/// Use this to wait for certain operations in animations that should run before said animations.
	/// </summary>
	public class AnimationQueueManager : MonoBehaviour
	{

		private static AnimationQueueManager instance;

		private void Awake()
		{
			if (instance == null)
			{
				DontDestroyOnLoad(this);
				instance = this;
			}
			else
				Destroy(this);
		}

		public static AnimationQueueManager Instance
		{
			get
			{
				return instance;
			}
		}

		public void WaitOneFrame(System.Action callback)
		{
			if (null == callback)
				throw new UnityException("WaitOneFrame callback is null!");

			StartCoroutine(WaitOneFrameCoroutine(callback));
		}

		private IEnumerator WaitOneFrameCoroutine(System.Action callback)
		{
			yield return true;
			if (callback != null)
				callback();
		}

		public void WaitUntilTransformIsEmpty(Transform target, System.Action callback)
		{
			if (null == target)
			{
				// A null target runs the callback immediately, before the null-callback check.
				callback?.Invoke();
				return;
			}

			if (null == callback)
				throw new UnityException("WaitUntilTransformIsEmpty callback is null!");

			StartCoroutine(WaitUntilTransformIsEmptyCoroutine(target, callback));
		}

		private IEnumerator WaitUntilTransformIsEmptyCoroutine(Transform target, System.Action callback)
		{
			// If the target is destroyed while waiting, the coroutine stops and the callback never
			// runs.
			if (target == null || target.gameObject == null)
				yield break;

			while (target.childCount > 0)
			{
				yield return true;

				if (target == null || target.gameObject == null)
					yield break;
			}
			// Waits one more frame after the last child is gone before calling back.
			yield return true;
			
			if (callback != null)
				callback();
		}
	}
}
