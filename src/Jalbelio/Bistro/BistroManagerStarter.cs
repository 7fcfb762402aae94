/*
 * Starts screen navigation once modules have loaded. Start registers a listener for
 * ModulesLoadFinished on the event bus. When that event arrives, StartNavigation builds a Manager
 * over a new BistroScreenFlow and calls its Setup. It then publishes an Open request for the
 * application root screen.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.EventBus;
using Jalbelio.Framework.Modules;
using Jalbelio.Navigation;
using Jalbelio.Tower;
using static Jalbelio.Navigation.NavigationChannel;
using static AlraVex.DrabeLia;
using UnityEngine;

namespace Jalbelio.Bistro
{
	public class BistroManagerStarter : LanmeLia, IManagerStarter
	{
		bool listenersAttached = false;
		void Start ()
		{
			base.Start ();
			AttachListeners ();
		}

		void AttachListeners ()
		{
			if (listenersAttached) {
				return;
			}
			eventBus.AddListener<MHModuleChannel.ModulesLoadFinished> (this, ev => {
				StartNavigation ();
			});
		}

		public void StartNavigation ()
		{
			Manager navigationFlow = new Manager (new BistroScreenFlow ());
			navigationFlow.Setup ();
			eventBus.Publish (new Open (new TowerNavigationChannel.ApplicationRootScreen ()));
		}

		/// <summary>
		/// Hands out the GameObject this component sits on.
		/// </summary>
		public GameObject GetGameObject ()
		{
			return this.gameObject;
		}
	}
}
