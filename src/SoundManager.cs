/*
 * Plays 2D audio for the game and keeps the player's sound settings. Start runs Init, which adds
 * two audio sources and loads the effects, music and master volume settings through MHPlayerPrefs.
 * It then subscribes to setting events on the shared eventBus and to register, play and stop
 * events on its own soundBus, and publishes itself last. Clips must be registered by name before
 * they can be played. One-shots share a single source, while each looping sound gets its own
 * pooled AudioSource. Every setting change goes through a property setter, which updates the
 * sources and saves the value back to prefs.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;
using System.Collections;
using Jalbelio.TelvoZo;
using System.Collections.Generic;

public class SoundManager : LanmeLia
{
    /// <summary>
    /// When set, startup forces effects and music on and the volume to full, ignoring the saved
    /// settings.
    /// </summary>
    public bool soundAlwaysOn = false;
    
	/// <summary>
	/// A separate bus made for this instance. Play, register and stop requests arrive here, while
	/// setting requests arrive on eventBus.
	/// </summary>
	public IEventBus soundBus = EventBus.BusFactory();

    private readonly string soundEffetsSettingKey = "soundEffectsSettingKey";
    private readonly string backgroundMusicSettingKey = "backgroundMusicSettingKey";
    private readonly string masterVolumeSettingKey = "masterVolumeSettingKey";

    private float _masterVolume = 1.0f;
    private bool _soundEffectsEnabled = false;
    private bool _backgroundMusicEnabled = false;

    /// <summary>
    /// Used only when prefs hold no saved value for the matching key.
    /// </summary>
    private bool defaultSoundEffectSetting = true;
    private bool defaultBackgroundMusicSetting = true;
    
    /// <summary>
    /// Maps a registered name to its loaded clip. It is created on the first RegisterSound call, so
    /// null means nothing has been registered yet.
    /// </summary>
    private Dictionary<string, AudioClip> audioClipDictionary;

    private AudioSource backgroundMusicAudioSource;
    private AudioSource soundEffectsAudioSource;

    /// <summary>
    /// Holds the sources for looping sounds. PlayLoopingSound reuses stopped entries before it adds
    /// new ones.
    /// </summary>
    private List<AudioSource> loopingSoundsAudioSources = new List<AudioSource>();

    /// <summary>
    /// Setting this saves the value right away. The value is read only when a sound starts, so
    /// loops that are already playing keep their old volume.
    /// </summary>
    private float masterVolume
    {
        get
        {
            return _masterVolume;
        }set
        {
            _masterVolume = value;
            MHPlayerPrefs.SetPref(masterVolumeSettingKey, masterVolume);
        }
    }

    private bool soundEffectsEnabled
    {
        get
        {
            return _soundEffectsEnabled;
        }
        // Order matters here: the source is toggled first, turning off then stops and discards the
        // looping sources, and the value is saved last.
        set
        {
            _soundEffectsEnabled = value;

            if (soundEffectsAudioSource != null)
            {
                soundEffectsAudioSource.enabled = _soundEffectsEnabled;
            }

            if (!_soundEffectsEnabled)
            {
                StopAllSoundEffects();
            }

            MHPlayerPrefs.SetPref(soundEffetsSettingKey, _soundEffectsEnabled);
        }
    }

    private bool backgroundMusicEnabled
    {
        get
        {
            return _backgroundMusicEnabled;
        }
        set
        {
            _backgroundMusicEnabled = value;

            if (backgroundMusicAudioSource != null)
            {
                backgroundMusicAudioSource.enabled = _backgroundMusicEnabled;
            }
            MHPlayerPrefs.SetPref(backgroundMusicSettingKey, _backgroundMusicEnabled);
        }
    }

    /// <summary>
    /// Hides the base Start with new. base.Start runs first, then this class's own setup.
    /// </summary>
    new void Start()
    {
        base.Start();
        Init();
    }
    
    /// <summary>
    /// Sources are added before settings are loaded so the setters find them and apply the loaded
    /// on/off state. Listeners are added before this instance is published.
    /// </summary>
    private void Init()
    {
        soundBus.SetNameForDebug("SoundManager");

        AddRequiredComponents();

        LoadPlayerPrefsSettings();

        AddListeners();

		eventBus.Publish(new StickyChannel.ProviderRequestAsync<SoundManager>(this));
    }

    private void LoadPlayerPrefsSettings()
    {
        soundEffectsEnabled = MHPlayerPrefs.GetPref(soundEffetsSettingKey, defaultSoundEffectSetting);
        backgroundMusicEnabled = MHPlayerPrefs.GetPref(backgroundMusicSettingKey, defaultBackgroundMusicSetting);
        // The current value of 1.0 is passed as the default, so a first launch gets full volume.
        masterVolume = MHPlayerPrefs.GetPref(masterVolumeSettingKey, masterVolume);
        
        // Each assignment below goes through a setter, so these forced values are also written to
        // prefs.
        if (soundAlwaysOn)
        {
            soundEffectsEnabled = true;
            backgroundMusicEnabled = true;
            masterVolume = 1f;
        }
    }

    /// <summary>
    /// Add2DAudioSource creates sources disabled. Enabling them here is then overridden by the
    /// setters in LoadPlayerPrefsSettings.
    /// </summary>
    private void AddRequiredComponents()
    {
        backgroundMusicAudioSource = Add2DAudioSource();
        backgroundMusicAudioSource.enabled = true;

        soundEffectsAudioSource = Add2DAudioSource();
        soundEffectsAudioSource.enabled = true;
    }
    
    private void AddListeners()
    {
        eventBus.AddListener<SoundChannel.ToggleAllSounds>(this, atToggleAllSounds);
        eventBus.AddListener<SoundChannel.ToggleBackgroundMusic>(this, atToggleBackgrounMusic);
        eventBus.AddListener<SoundChannel.ToggleSoundEffects>(this, atToggleSoundEffects);

        eventBus.AddListener<SoundChannel.SetSoundEffectsSetting>(this, atSetSoundEffectsSetting);
        eventBus.AddListener<SoundChannel.SetBackgroundMusicSetting>(this, atSetBackgroundMusicSetting);
        eventBus.AddListener<SoundChannel.SetMasterVolumeSetting>(this, atSetMasterVolumeSetting);

        soundBus.AddListener<SoundChannel.PlayAudioClip>(this, PlayAudioClip);
        soundBus.AddListener<SoundChannel.RegisterSoundClip>(this, AtRegisterSound);
        soundBus.AddListener<SoundChannel.StopAudioClip>(this, AtStopSound);
    }

    private void RemoveListeners()
    {
        eventBus.RemoveAllListeners(this);
    }
        
    /// <summary>
    /// Flips each flag on its own instead of setting both to one value. For example, effects on and
    /// music off become effects off and music on.
    /// </summary>
    private void atToggleAllSounds(SoundChannel.ToggleAllSounds e)
    {
        soundEffectsEnabled = !soundEffectsEnabled;
        backgroundMusicEnabled = !backgroundMusicEnabled;
    }

    private void atToggleSoundEffects(SoundChannel.ToggleSoundEffects e)
    {
        soundEffectsEnabled = !soundEffectsEnabled;
    }

    private void atToggleBackgrounMusic(SoundChannel.ToggleBackgroundMusic e)
    {
        backgroundMusicEnabled = !backgroundMusicEnabled;
    }

    private void atSetSoundEffectsSetting(SoundChannel.SetSoundEffectsSetting e)
    {
        soundEffectsEnabled = e.setting;
    }

    private void atSetBackgroundMusicSetting(SoundChannel.SetBackgroundMusicSetting e)
    {
        backgroundMusicEnabled = e.setting;
    }

    private void atSetMasterVolumeSetting(SoundChannel.SetMasterVolumeSetting e)
    {
        masterVolume = e.newValue;
    }

    public bool GetSoundEffectsSetting()
    {
        return soundEffectsEnabled;
    }

    public bool GetBackgroundMusicSetting()
    {
        return backgroundMusicEnabled;
    }

    public float GetMasterVolumeSetting()
    {
        return masterVolume;
    }
    
    /// <summary>
    /// A null or empty feature name falls back to RegisterSound's default feature.
    /// </summary>
    private void AtRegisterSound(SoundChannel.RegisterSoundClip e)
    {
        if (!string.IsNullOrEmpty(e.featureName))
        {
            RegisterSound(e.soundName, e.path, e.featureName);
        }
        else
        {
            RegisterSound(e.soundName, e.path);
        }
    }

    /// <summary>
    /// The first registration of a name wins and later ones are ignored. A clip that fails to load
    /// is not stored, so a later registration under the same name can try again.
    /// </summary>
    private void RegisterSound(string audioClipName, string audioClipPath, string featureName = "SoundPlayer")
    {
        if (audioClipDictionary == null)
        {
            audioClipDictionary = new Dictionary<string, AudioClip>();
        }

        if (audioClipDictionary.ContainsKey(audioClipName))
        {
            this.Log("Audio clip " + audioClipName + " already registered");
            return;
        }

		var audioClip = ResourceLoader.Load<AudioClip>(new FeatureSkinElementSlugs(featureName, audioClipPath));

        if (audioClip == null)
        {
            this.Log("Audio clip " + audioClipName + " not found at " + audioClipPath);
            return;
        }

        audioClipDictionary.Add(audioClipName, audioClip);
    }

    /// <summary>
    /// The name must already be registered. A delay of exactly 0 plays at once, and any other delay
    /// waits in a coroutine. Loop requests ignore the delay.
    /// </summary>
    private void PlayAudioClip(SoundChannel.PlayAudioClip e)
    {
        if (audioClipDictionary == null || !audioClipDictionary.ContainsKey(e.soundName))
        {
            this.Log("Can't play " + e.soundName + ", clip not registered");
            return;
        }

        if (!e.loop)
        {
            if (e.delay == 0)
            {
                PlayOneShot(audioClipDictionary[e.soundName], e.volume);
            }
            else
            {
                PlayOneShotWithDelay(audioClipDictionary[e.soundName], e.volume, e.delay);
            }
        }
        else
        {
            PlayLoopingSound(e.soundName, e.volume);
        }
    }

    /// <summary>
    /// Skips the request when effects are off or a pooled source already holds this clip. Otherwise
    /// it reuses the first stopped source or adds a new one. For example, with sources 0 and 2
    /// playing and source 1 stopped, source 1 gets the clip; with all three playing, a fourth
    /// source is added.
    /// </summary>
    private void PlayLoopingSound(string soundName, float volume = 1)
    {
        if (audioClipDictionary == null || !audioClipDictionary.ContainsKey(soundName))
        {
            this.Log("Can't play " + soundName + ", clip not registered");
            return;
        }

        if (!soundEffectsEnabled)
        {
            return;
        }

        if (IsPlayingLoopingSound(soundName))
        {
            return;
        }

        if (loopingSoundsAudioSources == null || loopingSoundsAudioSources.Count == 0)
        {
            AudioSource auSource = Add2DAudioSource();
            auSource.enabled = true;
            auSource.loop = true;
            auSource.clip = audioClipDictionary[soundName];
            // Volume is fixed when the sound starts: a masterVolume of 0.5 and a volume of 0.8
            // give 0.4.
            auSource.volume = masterVolume * volume;
            auSource.Play();
            loopingSoundsAudioSources.Add(auSource);
        }
        else
        {
            int index = 0;
            for (; index < loopingSoundsAudioSources.Count; index++)
            {
                if (!loopingSoundsAudioSources[index].isPlaying)
                {
                    break;
                }
            }

            if (index == loopingSoundsAudioSources.Count)
            {
                AudioSource newSource = Add2DAudioSource();
                newSource.enabled = true;
                newSource.loop = true;
                newSource.clip = audioClipDictionary[soundName];
                newSource.volume = masterVolume * volume;
                newSource.Play();
                loopingSoundsAudioSources.Add(newSource);
            }
            else
            {
                loopingSoundsAudioSources[index].enabled = true;
                loopingSoundsAudioSources[index].loop = true;
                loopingSoundsAudioSources[index].clip = audioClipDictionary[soundName];
                loopingSoundsAudioSources[index].volume = masterVolume * volume;
                loopingSoundsAudioSources[index].Play();
            }
        }
    }

    private void AtStopSound(SoundChannel.StopAudioClip e)
    {
        StopLoopingSound(e.soundName);
    }

    /// <summary>
    /// Unregistered names are logged and ignored. Otherwise it stops the first playing source that
    /// holds this clip, removes it from the pool and destroys that component.
    /// </summary>
    private void StopLoopingSound(string soundName)
    {
        if (audioClipDictionary == null || !audioClipDictionary.ContainsKey(soundName))
        {
            this.Log("Can't stop " + soundName + " sound not found.");
            return;
        }

        AudioSource audioSourceToRemove = null;

        for (int i = 0; i < loopingSoundsAudioSources.Count; i++)
        {
            if (loopingSoundsAudioSources[i].isPlaying && loopingSoundsAudioSources[i].clip == audioClipDictionary[soundName])
            {
                loopingSoundsAudioSources[i].Stop();
                audioSourceToRemove = loopingSoundsAudioSources[i];
                break;
            }
        }

        if (audioSourceToRemove != null)
        {
            loopingSoundsAudioSources.Remove(audioSourceToRemove);
            Destroy(audioSourceToRemove);
        }
    }

    private void PlayOneShotWithDelay(AudioClip clip, float volume = 1f, float delay = 0)
    {
        StartCoroutine(PlayOneShoutWithDelayCoroutine(clip, volume, delay));
    }
    
    /// <summary>
    /// PlayOneShot checks soundEffectsEnabled only when it runs, so a sound queued before effects
    /// are turned off is dropped after the wait.
    /// </summary>
    IEnumerator PlayOneShoutWithDelayCoroutine(AudioClip clip, float volume = 1f, float delay = 0)
    {
        if (delay != 0)
        {
            yield return new WaitForSeconds(delay);
        }

        PlayOneShot(clip, volume);
    }

    /// <summary>
    /// Final volume is masterVolume times volume. All one-shots share one source, so they can
    /// overlap and are all cut off together by its Stop.
    /// </summary>
    private void PlayOneShot(AudioClip clip, float volume = 1f)
    {
        if (soundEffectsAudioSource == null)
        {
            return;
        }

        if (!soundEffectsEnabled)
        {
            return;
        }

        if (clip != null)
        {
            this.Log("play \"" + clip.name + "\"");
            soundEffectsAudioSource.PlayOneShot(clip, masterVolume * volume);
        }
        else
        {
            this.Log("trying to play null audio clip");
        }
    }

    /// <summary>
    /// A spatial blend of 0 makes the source fully 2D. It starts disabled and does not play on
    /// awake, so callers must enable it before playing.
    /// </summary>
    private AudioSource Add2DAudioSource()
    {
        AudioSource source = gameObject.AddComponent<AudioSource>();
        source.enabled = false;
        source.spatialBlend = 0f;
        source.playOnAwake = false;

        return source;
    }

    /// <summary>
    /// Compares clip references only, without checking isPlaying. It indexes audioClipDictionary
    /// directly, so soundName must already be registered, which PlayLoopingSound checks before
    /// calling.
    /// </summary>
    bool IsPlayingLoopingSound(string soundName)
    {
        if (loopingSoundsAudioSources == null || loopingSoundsAudioSources.Count == 0)
        {
            return false;
        }

        for (int i = 0; i < loopingSoundsAudioSources.Count; i++)
        {
            if (loopingSoundsAudioSources[i].clip == audioClipDictionary[soundName])
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Entries are cleared from the list at once, but the components themselves are destroyed 0.1
    /// seconds later.
    /// </summary>
    private void StopAllSoundEffects()
    {
        if (soundEffectsAudioSource)
        {
            soundEffectsAudioSource.Stop();
        }

        if (loopingSoundsAudioSources != null && loopingSoundsAudioSources.Count > 0)
        {
            // Remove after a very short delay. This is needed as we use this method when user applies some option that
            // disables sound effects. If we would be stopping suddenly while remover sound effect sound suddenly, then unity would complain.
            for (int i = 0; i < loopingSoundsAudioSources.Count; i++)
            {
                RemoveAudioSourceWithDelay(loopingSoundsAudioSources[i]);
            }

            loopingSoundsAudioSources.Clear();
        }
    }

    private void RemoveAudioSourceWithDelay(AudioSource s)
    {
        StartCoroutine(RemoveAudioSourceWithDelayCoroutine(s, 0.1f));
    }

    /// <summary>
    /// Destroys only the AudioSource component, not the game object it sits on.
    /// </summary>
    IEnumerator RemoveAudioSourceWithDelayCoroutine(AudioSource s, float delay)
    {
        yield return new WaitForSeconds(delay);
        Destroy(s);
    }
}
