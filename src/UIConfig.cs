/*
 * Applies device and rendering settings once at Start: multi-touch, screen sleep timeout,
 * anti-aliasing, frame rate and DOTween setup. Frame rate follows the battery saver setting and is
 * applied again whenever a battery saver event arrives.
 */
using UnityEngine;
using Jalbelio.Events;
using AlraVex;
using DG.Tweening;

public class UIConfig : MonoBehaviour
{
	private const int lowFrameRate = 30;
	private const int highFrameRate = 60;

	public enum SleepTimeoutEnum
	{
		NeverSleep,
		SystemSetting,
		FixedValue
	}

	public bool multiTouchEnabled = false;
	public int antiAliasing = 0;

	public SleepTimeoutEnum sleepTimeout = SleepTimeoutEnum.NeverSleep;
	public int sleepTimeoutInSeconds = 0;

	void Start()
	{
		Input.multiTouchEnabled = multiTouchEnabled;

		switch (sleepTimeout)
		{
			case SleepTimeoutEnum.NeverSleep:
				Screen.sleepTimeout = SleepTimeout.NeverSleep;
				break;
			case SleepTimeoutEnum.SystemSetting:
				Screen.sleepTimeout = SleepTimeout.SystemSetting;
				break;
			case SleepTimeoutEnum.FixedValue:
				// In this mode sleepTimeoutInSeconds is passed through as the timeout in seconds.
				Screen.sleepTimeout = sleepTimeoutInSeconds;
				break;
			default:
				throw new UnityException("Unknown sleep timout setting!");
		}

		SetTargetFramerateFromSettings();
		EventBus.Instance.AddListener<UserProfileSettingsChannel.BatterySaver>(this, AtFramerateSettingChanged);

		QualitySettings.antiAliasing = antiAliasing;

		DOTween.Init(recycleAllByDefault: false, useSafeMode: false, logBehaviour: LogBehaviour.Verbose);
		// Preallocates room for 400 tweeners and 100 sequences.
		DOTween.SetTweensCapacity(400, 100);
	}

	void SetTargetFramerateFromSettings()
	{
		// Battery saver gives 30 fps with a vSync count of 2; otherwise the target is 60 fps with
		// a vSync count of 1.
		if (UserProfileSettings.BatterySaverSetting)
		{
			Application.targetFrameRate = lowFrameRate;
			QualitySettings.vSyncCount = 2;
		}
		else
		{
			Application.targetFrameRate = highFrameRate;
			QualitySettings.vSyncCount = 1;
		}
	}

	void AtFramerateSettingChanged(UserProfileSettingsChannel.BatterySaver e)
	{
		SetTargetFramerateFromSettings();
	}
}
