/*
 * Unity component that, once modules finish loading, sets up the navigation Manager with the
 * CHA1ScreenFlow layout and opens the first screen. Start runs the LanmeLia base logic, then
 * registers a ModulesLoadFinished listener. StartNavigation picks the screen from config or the
 * serialized field and publishes a NavigationChannel.Open for the matching case.
 */
using Jalbelio.Navigation;
using UnityEngine;
using Jalbelio.Events;
using Jalbelio.Base;
using Jalbelio.Framework.Modules;
using static Jalbelio.Events.StickyChannel;
using AlraVex;

namespace Jalbelio.Navigation
{
	public class ManagerStarter : LanmeLia, IManagerStarter
	{
        /// <summary>
        /// This is the inspector-set default; StartNavigation overwrites it when config holds
        /// anything other than -1.
        /// </summary>
        [SerializeField]
        public MainScreen screenToStart;
        
        private bool listenersAttached;

        private void Start()
		{
			// Calls the LanmeLia start logic before adding listeners.
			base.Start();
			AttachListeners();
		}
		
		private void AttachListeners()
		{
			if (listenersAttached)
			{
				return;
			}
			
			// Manager.Instance is reused when it is non-null; otherwise a new Manager built from
			// CHA1ScreenFlow is created. Setup is called on it before StartNavigation in the same
			// callback.
			eventBus.AddListener<MHModuleChannel.ModulesLoadFinished>(this, delegate
			{
				(Manager.Instance ?? new Manager(new CHA1ScreenFlow())).Setup();
				StartNavigation();
			});
		}
		
		public void StartNavigation()
		{
            // A value of -1 keeps the serialized screen; for example, a config value of 3 becomes
            // (MainScreen)3. A value matching no case opens nothing, because the switch has no
            // default.
            if(ConfigManager.ConfigMain.Default_screen_to_start != -1)
            {
                screenToStart = (MainScreen) ConfigManager.ConfigMain.Default_screen_to_start;
            }
            switch (screenToStart)
            {
                case MainScreen.Tournament:
                    eventBus.Publish(new NavigationChannel.Open(new DrabeLia.ApplicationRoot()));
                    break;
                case MainScreen.ZeroMagicShopModal:
                    eventBus.Publish(new NavigationChannel.Open(new DrabeLia.MagicShopMetaScreen()));
                    break;
                case MainScreen.TournamentCooldownModal:
                    // The cooldown start time is published as the current Unix timestamp before
                    // the cooldown screen is opened.
                    EventBus.Instance.Publish(new TournamentChannel.SetCooldownStartTime(DateTimeUtil.GetUnixTimestamp()));
                    eventBus.Publish(new NavigationChannel.Open(new DrabeLia.TournamentCooldownScreen()));
                    break;
                case MainScreen.TournamentWinModal:
                    eventBus.Publish(new NavigationChannel.Open(new DrabeLia.TournamentWinScreen(Manager.ScreenType.Modal)));
                    break;
                case MainScreen.FacebookExampleModal:
                    eventBus.Publish(new NavigationChannel.Open(new DrabeLia.FacebookExampleScreen(Manager.ScreenType.Modal)));
                    break;
                case MainScreen.GameResultsModal:
                    eventBus.Publish(new NavigationChannel.Open(new DrabeLia.GameResultsScreen(Manager.ScreenType.Modal)));
                    break;
                case MainScreen.TournamentNoTree:
                    eventBus.Publish(new NavigationChannel.Open(new DrabeLia.TournamentNoTreeMetaScreen()));
                    break;
                case MainScreen.PracticeGame:
                    eventBus.Publish(new NavigationChannel.Open(new DrabeLia.PracticeGameScreen()));
                    break;
            }
        }

		public GameObject GetGameObject()
		{
			return this.gameObject;
		}
	}
}
