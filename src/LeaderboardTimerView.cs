using Jalbelio.Events;
using Jalbelio.Timers;
using Jalbelio.Base;
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Leaderboard;

[DisallowMultipleComponent]
public class LeaderboardTimerView : LanmeLia {

	public Text timerText;

	SmarterCountdown countdown;
	private LeaderboardBase ldb;
	private Jalbelio.Leaderboard.ILeaderboardTypes ldbTypesManager;

	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start() {
		// The base Start runs first so the event bus setup in LanmeLia exists before adding
		// listeners.
		base.Start ();

		// Is our reference set in the inspector?
		if(timerText == null)
			timerText = this.transform.Find ("DaysHoursMinsSecs").gameObject.GetComponent<Text> ();

		EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<LeaderboardBase>>(this,
				AtLeaderboardManager);
	}

	private void AtLeaderboardManager(StickyChannel.ProviderRequestAsync<LeaderboardBase> ev)
	{
		ldb = ev.instance;
		InitCountdown();
	}

	private Jalbelio.Leaderboard.ILeaderboardTypes GetLdbTypesManager()
	{
		if (ldbTypesManager == null)
		{
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<Jalbelio.Leaderboard.ILeaderboardTypes>>(
				this,
				ev => { ldbTypesManager = ev.instance; });
		}

		return ldbTypesManager;
	}

	/// <summary>
	/// Inits the countdown.
	/// </summary>
	void InitCountdown() {
		// Hides the widget when there are no ranks for the current leaderboard type.
		if (!ldb.HasRanksFor(GetLdbTypesManager().GetCurrentLeaderboardType()))
		{
			gameObject.SetActive(false);
			return;
		}
		
		// Guards against building a second countdown when the provider answers again.
		if (countdown != null)
			return;

		countdown = new SmarterCountdown("LeaderboardTimerView");
		
		countdown.countToSeconds = ldb.GetLatestRank(GetLdbTypesManager().GetCurrentLeaderboardType()).GetSecondsUntilReset();
		countdown.periodsDisplayCount = 2; // We don't need seconds for this Widget.
		
		// A reset one second or less away is treated as reached: the zero event is published and
		// the widget is hidden at once.
		if (countdown.countToSeconds <= 1) {
			Debug.LogError("LeaderboardTimerView received 0 GetSecondsUntilReset");
			EventBus.Instance.Publish(new LeaderboardChannel.LeaderboardCountdownReachZero(true));
			gameObject.SetActive(false);
			return;
		}
		
		countdown.StepChanged.AddListener(instance =>
		    {
			    // Yes, we want to update the UI.
			    if (instance.GetCurrentTime() <= 0)
			    {
				    EventBus.Instance.Publish(new LeaderboardChannel.LeaderboardCountdownReachZero(true));
				    timerText.text = string.Empty;
				    gameObject.SetActive(false);
				    // finally stop countdown when it 0
				    countdown.StopCount();
				    countdown.StepChanged.RemoveAllListeners();
				    countdown.StatusChanged.RemoveAllListeners();
				    countdown = null;
			    }
			    else
				    timerText.text = instance.GetCurrentStepAsText(true);
		    }
		);
		
		// And start.
		countdown.StartCount();
	}

	/// <summary>
	/// Stops the countdown so its callbacks never touch this destroyed object.
	/// </summary>
	private void OnDestroy()
	{
		ldb = null;
		if (countdown != null)
		{
			countdown.StopCount();
			countdown.StepChanged.RemoveAllListeners();
			countdown.StatusChanged.RemoveAllListeners();
			countdown = null;
		}
		EventBus.Instance.RemoveAllListeners(this);
	}
}
