/*
 * App module that creates the tracking manager when the app starts and keeps a reference to it.
 */
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.Serialization;

namespace Jalbelio.TuneAppTracking
{
    public class TuneMobileAppTrackerMHModule : MHModule
    {
		private TuneMobileAppTracker manager;

		public override void AtStartApp()
		{       
			manager = new TuneMobileAppTracker();
			manager.ToString();
		}
    }
}
