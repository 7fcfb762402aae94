/*
 * Counts a Text's number from startValue to endValue over a fixed duration using a DOTween tween.
 * Each step is formatted with numberFormat. At start and completion it fires UnityEvents and
 * animation triggers on child objects. Init lazily caches the Text and shows defaultValue.
 * StartCount always stops any running tween first. SpeedUpAnimation sets the time scale of the
 * current tween and of the next one.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.Events;
using Jalbelio.Base;
using Jalbelio.Events;

[
DisallowMultipleComponent,
RequireComponent(typeof(Text)) // selbst per RequireComponent setzen
]
public class CounterUIFixedDuration : LanmeLia {
	
	public float duration = 2f;                     // in Sekunde angeben
	public string defaultValue = string.Empty;      // spart beim Prefab einsetzen das Startwert-Setzen
	public int startValue = 0;                      // wenn nicht angegeben bei StartCount(... wird mit diesem Wert gerechnet
	public int endValue = 100;
	public string numberFormat = "+#;-#;0";         // https://docs.microsoft.com/de-de/dotnet/standard/base-types/custom-numeric-format-strings
	public bool autoStart;
	public float delay;

	public UnityEvent OnStart;
	public UnityEvent OnComplete;

	public string startTrigger = string.Empty;
	public string endTrigger = string.Empty;

	protected Text txt;
	protected Tween tween;
	protected int value;

	private bool animationSpeedUp = false;
	private float timeScaleSpeedUp = 1;

	void Start() {
		base.Start();

		Init();

		if (autoStart)
			StartCount();
	}

	protected void Init() {
		// Returns early once the Text is cached, so Start and StartCount can both call Init
		// safely.
		if (null != txt) return;

		txt = this.GetComponent<Text>();
		if (null == txt)
			throw new UnityException("GO" + gameObject.name + " needs a Text component for CounterUI");

		txt.text = defaultValue;
	}

	/// <summary>
	/// The factor multiplies playback speed, so 2 halves the effective duration.
	/// </summary>
	public void SpeedUpAnimation(float factor) {
		timeScaleSpeedUp = factor;
		animationSpeedUp = true;

		if (tween != null) {
			tween.timeScale = factor;
		}
	}

	//----------------------------------------------------
	public void StartCount() {
		Init();
		StopCount();

		// workaround, see https://forum.unity.com/threads/dotween-completes-instantly-instead-of-play-for-zero-second-tweens.491158/
		float durationThing = animationSpeedUp && this.startValue == this.endValue ? 0 : this.duration;

		this.value = startValue;
		// Every step writes the formatted value to the text. With "+#;-#;0", 5 shows as "+5", -3
		// as "-3" and 0 as "0".
		tween = DOTween.To(() => this.value, (x) => { txt.text = x.ToString(this.numberFormat); this.value = x; }, endValue, durationThing).SetDelay(this.delay);
		tween.OnPlay(() => {
			OnStart.Invoke();
			AnimationHelper.StartAllAnimationsInChildren(this.gameObject, startTrigger);
		});
		tween.OnStepComplete(() => {
			OnComplete.Invoke();
			AnimationHelper.StartAllAnimationsInChildren(this.gameObject, endTrigger);
			// Writing endValue again leaves the exact final number displayed after the last step.
			txt.text = endValue.ToString(this.numberFormat);
		});
		this.Log("CountUI", gameObject.name, "from", startValue.ToString(), "to", endValue.ToString());
		tween.PlayForward();

		if (animationSpeedUp) {
			tween.timeScale = timeScaleSpeedUp;
		}
	}

	public void StopCount() {
		if (null == this.tween) return;

		// Clearing the flag here also happens when StartCount calls this method, so a factor set
		// before restarting a running counter does not carry over.
		animationSpeedUp = false;

		this.tween.Complete(true);  // setzt die TXT.text auf den endValue, falls das Tween noch gelaufen ist 
		this.tween.Kill(true);      // alle laufenden Tweens killen, mit complete auf den von DOtween errechneten endValue setzen
		this.tween = null;
	}

}
