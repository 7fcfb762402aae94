using Jalbelio.Events;

/// <summary>
/// Every sound message inherits channelName, so all of them share one channel name.
/// </summary>
public class SoundChannel : GameEvent
{

	/// <summary>
	/// This field is public and writable, so one instance can change its own channel name.
	/// </summary>
	public string channelName = "SoundChannel";

	/// <summary>
	/// The toggle messages carry no data. The receiver flips its current state.
	/// </summary>
	public class ToggleAllSounds : SoundChannel
	{

	}
	public class ToggleSoundEffects : SoundChannel
	{

	}	
	public class ToggleBackgroundMusic : SoundChannel
	{

	}
	/// <summary>
	/// The setting messages carry an absolute value, unlike the toggles.
	/// </summary>
	public class SetSoundEffectsSetting : SoundChannel
	{
		public bool setting;
		public SetSoundEffectsSetting(bool setting)
		{
			this.setting = setting;
		}
	}	
	public class SetBackgroundMusicSetting : SoundChannel
	{
		public bool setting;
		public SetBackgroundMusicSetting(bool setting)
		{
			this.setting = setting;
		}
	}
	/// <summary>
	/// The volume value is passed through with no range check here.
	/// </summary>
	public class SetMasterVolumeSetting : SoundChannel
	{
        public float newValue;
        public SetMasterVolumeSetting(float newValue)
        {
            this.newValue = newValue;
        }
	}

	/**
	 * Use this to register a sound that is to be played later (example: when a button is pressed).
	 * 
	 * @param1: soundName is a friendly name for the sound we may want to call later.
	 * @param1: path is a path to where the sound lives in the Resources folder. Note: it is case sensitive.
	 *
	 * @example: new SoundChannel.RegisterSoundClip("PageFlip", "Sounds/GamblePageFlip");
	 * @example: new SoundChannel.RegisterSoundClip("WolfGrowling", "Sounds/EnsorcelledGarden/WolfGrowl");
	 */
	public class RegisterSoundClip : SoundChannel
	{
		public string soundName;
		public string path;
		/// <summary>
		/// This stays null when the two-argument constructor is used.
		/// </summary>
		public string featureName;
        public RegisterSoundClip(string soundName, string path)
		{
			this.soundName = soundName;
			this.path = path;
		}

		public RegisterSoundClip(string soundName, string path, string featureName)
		{
			this.soundName = soundName;
			this.path = path;
			this.featureName = featureName;
		}		
	}

	/**
	 * Use this shortcut to trigger a click sound event. It is a short loud click click click sound.
	 * 
	 *
	 * @example: EventBus.Instance.Publish(new SoundChannel.ButtonClickSoundEvent());
	 */
	public class ButtonClickSoundEvent : SoundChannel
	{
	}

	/**
	 * Use this to play a sound. You may want to use the Jalbelio.Sound.PlayClipAtPoint(string, Vector3) for playing
	 * them at locations instead. This function accepts a SoundChannel.RegisterSoundClip object.
	 * 
	 * @param1: clipName the friendly name of the sound (the soundName of SoundChannel.RegisterSoundClip)
	 *
	 * @example: EventBus.Instance.Publish(new SoundChannel.PlayAudioClip("PageFlip"));
	 * @example: EventBus.Instance.Publish(new SoundChannel.PlayAudioClip("WolfGrowling));
	 */
	public class PlayAudioClip : SoundChannel
	{
		public string soundName;
		/// <summary>
		/// The single-argument constructor leaves loop false, delay 0 and volume 1.
		/// </summary>
		public bool loop;
		public float delay;
		/// <summary>
		/// The four-argument constructor overwrites this default.
		/// </summary>
		public float volume = 1.0f;
		public PlayAudioClip(string clipName)
		{
            soundName = clipName;
		}

		public PlayAudioClip(string clipName, float volume, bool loop, float delay)
		{
            soundName = clipName;
			this.volume = volume;
            this.loop = loop;
            this.delay = delay;
		}
	}

	/**
	 * Use this to stop a sound.
	 * 
	 * @param1: soundName the friendly name of the sound (the soundName of SoundChannel.RegisterSoundClip) to stop
	 *
	 * @example: EventBus.Instance.Publish(new SoundChannel.StopAudioClip("PageFlip"));
	 */	
    public class StopAudioClip : SoundChannel
    {
        /// <summary>
        /// The name must match the soundName given when the clip was registered.
        /// </summary>
        public string soundName;
        public StopAudioClip(string soundName)
        {
            this.soundName = soundName;
        }
    }	
}
