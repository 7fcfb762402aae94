/*
 * Shows a sliding sound-effects toggle panel and keeps the toggle in step with the stored sound
 * setting. Start finds the animator on the child named Toggle and subscribes to event bus
 * messages. When a SoundManager arrives, the toggle is set to its setting. ShowVolumeButton slides
 * the panel in unless the settings screen is open, and with autoHide a timed Invoke slides it out.
 * Navigation events track whether that screen is open.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Navigation;
using static Jalbelio.Tower.SinglePlayerNavigationChannel;

public class VolumeButton : LanmeLia {
	private AndroidJavaClass androidClass;
	private SoundManager sm;

    /// <summary>
    /// Seconds the panel stays up after being shown or pressed before HideVolumeButton runs.
    /// </summary>
    const float AUTO_CLOSE_TIMER = 5f;
    private Animator turnOnAnimator;
	private bool voulumeButtonVisible;
	private bool settingsMenuOpened;
	
	public bool autoHide = true;
	// Use this for initialization
	void Start () {
		base.Start();

		AndroidJNI.AttachCurrentThread();
		androidClass = new AndroidJavaClass("com.jalbelio.solitaire.UnityBridge");
		Logger.Warn(androidClass.ToString());
		GameObject volumeToggle = transform.Find("Toggle").gameObject;
		turnOnAnimator = volumeToggle.GetComponent<Animator>();
		AddListeners();
	}

	void AddListeners (){
		EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<SoundManager>>(this, AtSoundManager);
		EventBus.Instance.AddListener<DebugChannel.ShowVolumeButton>(this, AtDebugAction);
		EventBus.Instance.AddListener<NavigationChannel.AutoOpen>(this, AtAutoOpenNode);
		EventBus.Instance.AddListener<NavigationChannel.AutoClose>(this, AtAutoCloseNode);
	}

	void AtSoundManager(StickyChannel.ProviderRequestAsync<SoundManager> ev){
		sm = ev.instance;
		SetVolumeState();
	}

    void AtAutoOpenNode(NavigationChannel.AutoOpen ev)
    {
        // Matches by type name only. Opening settings hides a visible panel at once and drops its
        // pending timed hide.
        if (ev.screen.GetType().Name == typeof (SettingsScreen).Name)
        {
            settingsMenuOpened = true;
			if(voulumeButtonVisible){
				CancelInvoke("HideVolumeButton");
				HideVolumeButton();
			}
        }
    }

    protected virtual void AtAutoCloseNode(NavigationChannel.AutoClose ev) {
        if (ev.sender.GetType().Name == typeof (SettingsScreen).Name)
        {
            settingsMenuOpened = false;
        }
    }

	/// <summary>
	/// Uses instant mode, so restoring the stored setting plays the toggle quickly and neither
	/// announces a press nor restarts the hide timer.
	/// </summary>
	void SetVolumeState(){
		if(sm==null){ //sm is null if the sound button is pressed when the sound manager is not instanciated
			return;
		}
		bool soundEffectsEnabled = sm.GetSoundEffectsSetting();
		if(soundEffectsEnabled)
		{
			TurnOn(true);
		}
		else
		{
			TurnOff(true);
		}	
	}
	/// <summary>
	/// The message argument is not read; the debug handler passes an empty string.
	/// </summary>
	public void ShowVolumeButton(string message) {
        if (settingsMenuOpened)
            return;
	
		EventBus.Instance.Publish(new VolumeEventChannel.SoundButtonOpened());
		SetVolumeState();
		Animator ac = gameObject.GetComponent<Animator>();
		voulumeButtonVisible = true;
		ac.Play("VolumeSlideIN");
		
		if (autoHide) {
			// Cancelling first makes repeated shows restart the countdown rather than queue
			// several hides.
			CancelInvoke("HideVolumeButton");
			Invoke("HideVolumeButton", AUTO_CLOSE_TIMER);	
		}
	}

	void HideVolumeButton() {
		Animator ac = gameObject.GetComponent<Animator>();
		ac.Play("VolumeSlideOUT");
		voulumeButtonVisible = false;
	}

	public void TurnOn(bool instantAnimation){
		if(instantAnimation){
			// Running the animator 20 times faster makes the switch look immediate.
			turnOnAnimator.speed = 20;
		}

		turnOnAnimator.Play("OFFtoON");
		EventBus.Instance.Publish(new SoundChannel.SetSoundEffectsSetting(true));
		// The listener volume is read only for the log line.
		float currentVolume = AudioListener.volume;
		this.Log ("VolumeButton", "VolumeButton + system volume = "+currentVolume);
		// A real press keeps the panel open for another full countdown and announces soundOn.
		if(!instantAnimation){
			if (autoHide) {
				CancelInvoke("HideVolumeButton");
				Invoke("HideVolumeButton", AUTO_CLOSE_TIMER);
			}
			EventBus.Instance.Publish(new VolumeEventChannel.SoundButtonPressed(VolumeEventChannel.SoundButtonAction.soundOn));
		}
		
	}
	public void TurnOff(bool instantAnimation){
		if(instantAnimation){
			turnOnAnimator.speed = 20;
		}
		turnOnAnimator.Play("ONtoOFF");
		
		EventBus.Instance.Publish(new SoundChannel.SetSoundEffectsSetting(false));
		if(!instantAnimation){
			if (autoHide) {
				CancelInvoke("HideVolumeButton");
				Invoke("HideVolumeButton", AUTO_CLOSE_TIMER);
			}
			EventBus.Instance.Publish(new VolumeEventChannel.SoundButtonPressed(VolumeEventChannel.SoundButtonAction.soundOff));
		}
	}
	
	void AtDebugAction(DebugChannel.ShowVolumeButton e){
		ShowVolumeButton(string.Empty);
	}
}
