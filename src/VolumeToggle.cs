using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine.UI;

/// <summary>
/// The sound on/off toggle of a settings modal (VolumeButton/SoundToggle): shows the stored sound
/// effects setting and changes it when the player flips the toggle.
/// </summary>
public class VolumeToggle : LanmeLia, IPoolRelease
{
	private Toggle toggle;

	public void Init()
	{
		toggle = GetComponentInChildren<Toggle>(true);
		EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<SoundManager>>(this, (e) => {
			toggle.SetIsOnWithoutNotify(e.instance.GetSoundEffectsSetting());
		});
		toggle.onValueChanged.AddListener(AtToggleChanged);
	}

	private void AtToggleChanged(bool isOn)
	{
		EventBus.Instance.Publish(new SoundChannel.SetSoundEffectsSetting(isOn));
		EventBus.Instance.Publish(new VolumeEventChannel.SoundButtonPressed(isOn ? VolumeEventChannel.SoundButtonAction.soundOn : VolumeEventChannel.SoundButtonAction.soundOff));
	}

	public void ReleaseObject()
	{
		if (toggle != null)
		{
			toggle.onValueChanged.RemoveListener(AtToggleChanged);
		}
		EventBus.Instance.RemoveAllListeners(this);
		PoolManager.ReleaseObject(gameObject);
	}
}
