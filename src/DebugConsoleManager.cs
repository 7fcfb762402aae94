/*
 * Applies the inspector's Android JNI debug flag, then decides whether the debug console stays
 * active. If it does, a series of named debug-menu entries are published on the event bus. If not,
 * the object is deactivated. Each entry's delegate runs only when chosen, publishing navigation,
 * notification or UI events or changing local settings.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.DebugChannel;
using Jalbelio.BoardV2.Test;
using AlraVex;
using Jalbelio.Navigation;
using Jalbelio.Notifications;
using Jalbelio.SplitTests;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Leaderboard;



public class DebugConsoleManager : LanmeLia
{
	public Transform debugConsolePrefab;

	public bool EnableConsoleInEditor = true;
	public bool EnableConsoleInRelease = false;
	public bool AndroidJNIHelperDebug = false;


	private UserManager user;
	private TournamentManager tournament;
	private SplitTestsManager split;
	private LeaderboardBase leaderboard;

	protected override void Start() {
		AndroidJNIHelper.debug = AndroidJNIHelperDebug;
		// The flag is set now and again two frames later, restoring the inspector value if
		// something changed it in between.
		StartCoroutine(ResetJNIDebugFlagWithDelay());
		
		base.Start();

		bool enable = true;
        // Because enable starts true, this reduces to isDebugBuild || EnableConsoleInRelease.
        enable &= UnityEngine.Debug.isDebugBuild || EnableConsoleInRelease; // we disable globaly only if this is a release and debug console is not enabled

		if(!enable) {
			// base.Start has already run; deactivating only skips adding the menu entries.
			gameObject.SetActive(false);
			return;
		}

		eventBus.Publish(new AddDebugFunction(){
			name = "Various/Toggle Cards-Count", 
			function = delegate () {
				PileViewDebugCount[] pileViewCounts = GameObject.FindObjectsOfType(typeof(PileViewDebugCount)) as PileViewDebugCount[];
				foreach(PileViewDebugCount viewCount in pileViewCounts) {
					viewCount.SetToggle();
				}
			}
		});

		eventBus.Publish(new AddDebugFunction(){
			name = "Various/Reset RateUs flag", 
			function = delegate () {
				RateHelper.SetRateModalShown(false);
			}
		});

		eventBus.Publish(new AddDebugFunction(){
			name = "Various/Open RateUs", 
			function = delegate () {
				eventBus.Publish(new NavigationChannel.Open(new DrabeLia.RateUsScreen(Jalbelio.Navigation.Manager.ScreenType.Modal),true));
            }
		});

		eventBus.Publish(new AddDebugFunction(){
			name = "Various/Show Sound Button", 
			function = delegate () {
				eventBus.Publish(new ShowVolumeButton());
			}
		});

		eventBus.Publish(new AddDebugFunction(){
			name = "Notifications/Send Debug Notification", 
			function = delegate () {
				EventBus.Instance.Publish(new NotificationsChannel.ScheduleNotification(NotificationType.Debug));
			}
		});

		eventBus.Publish(new AddDebugFunction(){
			name = "Various/orientation force", 
			function = delegate () {
				Screen.orientation = ScreenOrientation.Portrait;
			}
		});

		eventBus.Publish(new AddDebugFunction(){
			name = "Various/Reset tournament cooldown", 
			function = delegate () {
				// Choosing this entry only adds a listener; the cooldown resets when a later
				// ProviderRequestAsync<BaseTournamentManager> event arrives, and each press adds
				// another listener.
				EventBus.Instance.AddListener<ProviderRequestAsync<BaseTournamentManager>>(this, delegate(ProviderRequestAsync<BaseTournamentManager> ev) {
					(ev.instance as TournamentManager).ResetCooldown();
				});
			}
		});
	}
    
	
	IEnumerator ResetJNIDebugFlagWithDelay() {
		// Each yield null waits one frame, so the reset happens two frames after Start.
		yield return null;
		yield return null;
		AndroidJNIHelper.debug = AndroidJNIHelperDebug;
	}
}
