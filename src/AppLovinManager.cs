/*
 * Starts the AppLovin SDK with a temporary listener object that holds the splash screen. On Start
 * the listener posts SplashWaitForLoad on the event bus. It then posts SplashFinishedLoading once,
 * after one second or when an interstitial load result arrives, whichever comes first. A load
 * result or the splash loader finishing destroys it, and the destroyed flag stops a second
 * Destroy.
 */
using System;
using Jalbelio.Base;
using UnityEngine;
using DG.Tweening;

public class AppLovinDummyListener : LanmeLia {
	bool destroyed = false;
	bool needSendSplashFinished = true;
	float waitForSecondsAtStart = 1f;

	void Start () {
		Jalbelio.Events.EventBus.Instance.AddListener<SplashScreenLoaderChannel.SplashScreenLoaderFinished>(this, (SplashScreenLoaderChannel.SplashScreenLoaderFinished e) => {
			if (!destroyed) {
				destroyed = true;
				Destroy(gameObject);
			}
		});
		Jalbelio.Events.EventBus.Instance.Publish(new Jalbelio.Events.StickyChannel.SplashWaitForLoad(GetType().Name));

		var seq = DG.Tweening.DOTween.Sequence();
		seq.AppendInterval(waitForSecondsAtStart);
		seq.AppendCallback(() => {
			TellSplashFinished();
		});
		seq.Play();
	}

	void TellSplashFinished () {
		if (needSendSplashFinished) {
			Jalbelio.Events.EventBus.Instance.Publish(new Jalbelio.Events.StickyChannel.SplashFinishedLoading(GetType().Name));
			needSendSplashFinished = false;
		}
	}

	void InterstialLoaded (bool success) {
		if (!destroyed) {
			TellSplashFinished();
			destroyed = true;
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Any text containing LOADEDINTER counts as loaded; only exactly LOADINTERFAILED counts as a
	/// failure. Both end the wait.
	/// </summary>
	void onAppLovinEventReceived(string ev) {
		if (destroyed) return;
		if (ev.Contains("LOADEDINTER")) {
			InterstialLoaded(true);
		} else if (string.Equals(ev, "LOADINTERFAILED")) {
			InterstialLoaded(false);
		}
	}

	public static string CreateDummyListener () {
		var go = new GameObject();
		go.name = "DummyAppLovinListener";
		if (go.GetComponent<AppLovinDummyListener>() != null) {
			throw new UnityException("AppLovin dummy listener already created!");
		}
		go.AddComponent<AppLovinDummyListener>();
		return go.name;
	}
}

public class AppLovinManager : BelriLin {
	string dummyListener;

	/// <summary>
	/// Order matters: the listener must exist before the SDK is told its name and before the
	/// preload. An exception is logged, not rethrown, so later steps are skipped.
	/// </summary>
	public AppLovinManager () {
		try {
			AppLovin.InitializeSdk();
			dummyListener = AppLovinDummyListener.CreateDummyListener();
			AppLovin.SetUnityAdListener(dummyListener);
			AppLovin.PreloadInterstitial();
		} catch (Exception e) {
			Debug.LogException(e);
		}
	}
}
