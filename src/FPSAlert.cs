/*
 * Keeps an exponential moving average of frame time while the app has focus, starting once the
 * splash loader reports it has finished. At three delays after that event it compares the
 * resulting frames per second with two thresholds. A rate above thresholdMin only logs; any lower
 * rate throws a UnityException whose message names the band that was hit.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;

public class FPSAlert : LanmeLia {

	public int thresholdMin = 30;
	public int thresholdWorst = 15;
	
	public int secFromStartToCheck = 10;
	public int secFromStartToCheck2 = 40;
	public int secFromStartToCheck3 = 70;
	float deltaTime = 0.0f;
	bool count;
	
	void Start ()
	{

		EventBus.Instance.AddListener<SplashScreenLoaderChannel.SplashScreenLoaderFinished> (this, delegate(SplashScreenLoaderChannel.SplashScreenLoaderFinished ev) {
			// The delays count from the splash event, not from Start.
			Invoke("Check", secFromStartToCheck);
			Invoke("Check2", secFromStartToCheck2);
			Invoke("Check3", secFromStartToCheck3);
			count = true;
		});
	}

	void OnApplicationFocus(bool focusStatus)
	{
		count = focusStatus;
	}

	public float GetOverallAvg()
	{
		// Before any frame is counted deltaTime is 0, so this gives infinity and the check passes.
		return 1.0f / deltaTime;
	}

	void Update()
	{
		// Each frame moves the average 10% toward the latest delta: from 0.02, a 0.03 frame gives
		// 0.021, about 47.6 fps.
		if (count)
			deltaTime += (Time.deltaTime  - deltaTime) * 0.1f;
	}

	public void Check()
	{
		CheckCommon(secFromStartToCheck);
	}

	public void Check2()
	{
		CheckCommon(secFromStartToCheck2);
	}

	public void Check3()
	{
		CheckCommon(secFromStartToCheck3);
	}

	public void CheckCommon(int sec)
	{
		if (GetOverallAvg() > thresholdMin)
		{
			Debug.Log("FPS check " + sec + "s pass ok");
		}
		else if (GetOverallAvg() > thresholdWorst)
		{
			throw new UnityException("Game " + sec + "s low fps " + thresholdWorst + "/" + thresholdMin);
		}
		else
		{
			throw new UnityException("Game " + sec + "s low fps 0/" + thresholdWorst);
		}
	}

}
