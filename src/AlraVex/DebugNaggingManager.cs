/*
 * Registers two entries in the debug menu when the component starts. One opens the nagging screen
 * as a modal, and the other sets the stored nagging view count back to zero.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Navigation;
using AlraVex;
using UnityEngine;
using UnityEngine.Events;


namespace AlraVex
{
	public class DebugNaggingManager : LanmeLia
	{
	    private string naggingKey = "naggingScreenCount";

		void Start ()
		{
			base.Start ();
			AddDebugMethods();
		}

		private void AddDebugMethods ()
		{
			EventBus.Instance.Publish (new Jalbelio.Events.DebugChannel.AddDebugFunction {
				name = "Various/Show nagging screen",
				function = () =>
				{
					eventBus.Publish(new NavigationChannel.Open(new DrabeLia.NaggingScreen(Jalbelio.Navigation.Manager.ScreenType.Modal), true));
				}
			});

		    EventBus.Instance.Publish(new DebugChannel.AddDebugFunction
				{
					name = "Various/Reset nagging screen view count",
					function = () =>
					{
						// Zero is written under naggingKey, which is the key the view count is
						// stored under.
						MHPlayerPrefs.SetPref(naggingKey, 0);
					}
				});

		}
	}
}
