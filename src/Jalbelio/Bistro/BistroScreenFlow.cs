/*
 * Defines the app's screen sequences and registers a navigation node for each screen name. The
 * constructor fills a dictionary that maps the Type.Name of a meta screen to an ordered array of
 * screens, and GetScreens hands out that same dictionary. Setup publishes one RegisterNode event
 * per screen name on the given bus. It pairs most screens with a node object and every meta-screen
 * name with null. The two parts meet only through shared strings: sequence keys and their screens
 * use the same simple type names that Setup registers.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Navigation;
using Jalbelio.Tower;
using Jalbelio.Tower.Menu;
using static Jalbelio.Navigation.Manager;
using static AlraVex.DrabeLia;
using UnityEngine;
using static Jalbelio.Navigation.NavigationChannel;
using static Jalbelio.Events.StickyChannel;

namespace Jalbelio.Bistro
{
    public class BistroScreenFlow : BelriLin, IScreenFlow
    {

        /// <summary>
        /// Keys are simple type names, not namespace-qualified, and each array keeps its screens in
        /// the order written below.
        /// </summary>
        Dictionary<string, MHScreen[]> screenFlow;
        
        public BistroScreenFlow()
        {
            screenFlow = new Dictionary<string,MHScreen[]>();
            // Dictionary.Add throws ArgumentException on a repeated key, so each meta-screen type
            // can head at most one sequence. XPromoInterstitialScreen appears in this sequence and
            // in the GameEndMetaScreen one, and only the placementZone in its XPromoArgs tells the
            // two apart.
            screenFlow.Add(
				typeof(ApplicationStartMetaScreen).Name,
                new MHScreen[]{
				new SplashScreenLoaderScreen(ScreenType.Screen),
                new NaggingScreen(ScreenType.Screen),
                new MyAccountScreen(ScreenType.Screen, true),
                new CrossPromo.XPromoInterstitialScreen(ScreenType.Modal, new CrossPromo.XPromoArgs(){
                    placementZone = CrossPromo.RalraLio.PlacementZone.INTERSTITIAL_START_APP,
                    fromFlow = true,
                }),
                new NewLeaderboardMenuScreen(ScreenType.Modal),
                new TowerNavigationChannel.TowerScreen(ScreenType.Screen)
                }
            );
            // The game meta screen leads to a single full screen, with no modals before it.
            screenFlow.Add(
				typeof(TowerNavigationChannel.TowerGameMetaScreen).Name,
                new MHScreen[]{
				new TowerNavigationChannel.GameScreen(ScreenType.Screen),
                }
            );
			// Every entry of the game-start sequence is a modal. DashboardEventPopupScreen also
			// forms the whole DashboardEventPopupMetaScreen sequence below, so one screen type is
			// reachable from two keys.
			screenFlow.Add(
				typeof(GameStartMetaScreen).Name,
				new MHScreen[]{
					new TowerNavigationChannel.FacebookSessionExpiredScreen(ScreenType.Modal),
					new RateUsScreen(ScreenType.Modal),
					new DashboardEventPopupScreen(ScreenType.Modal),
                    new TowerTransitionRoundStartScreen(ScreenType.Modal)
           		}
           	);
			// Setup binds TowerTransitionRoundEndScreen to TournamentEndTransitionNode, whose
			// Attach shows the TournamentEndTransition modal.
			screenFlow.Add(
				typeof(GameEndMetaScreen).Name,
				new MHScreen[]{
					new WelcomeGiftScreen(ScreenType.Modal),
					new TowerTransitionRoundEndScreen(ScreenType.Modal),
					new TowerNavigationChannel.TowerLeaderboardScreen(ScreenType.Modal),
                    new CrossPromo.XPromoInterstitialScreen(ScreenType.Modal, new CrossPromo.XPromoArgs(){
                        placementZone = CrossPromo.RalraLio.PlacementZone.INTERSTITIAL_AFTER_ROUND,
                        fromFlow = true,
                    }),
                    new NewLeaderboardMenuScreen(ScreenType.Modal)
           		}
           	);
			screenFlow.Add(
				typeof(MagicShopMetaScreen).Name,
				new MHScreen[]{
					new MagicShopScreen(ScreenType.Modal),
            		new UpsaleShopScreen(ScreenType.Modal)

           		}
           	);
			screenFlow.Add(
				typeof(DashboardEventPopupMetaScreen).Name,
				new MHScreen[]{
					new DashboardEventPopupScreen(ScreenType.Modal)
           		}
           	);
			screenFlow.Add(
				typeof(NewGameShopMetaScreen).Name,
				new MHScreen[]{
					new NewGameShopScreen(ScreenType.Modal)
           		}
           	);
		}

        public void Setup(Manager nav, IEventBus bus)
        {
			// The root screen gets its own TowerRootNode. The seven meta-screen names that follow
			// are registered with a null node, and each of them is also a key of the constructor's
			// dictionary.
			bus.Publish(new RegisterNode (typeof(TowerNavigationChannel.ApplicationRootScreen).Name, new TowerRootNode()));
			bus.Publish(new RegisterNode (typeof(ApplicationStartMetaScreen).Name, null));
            bus.Publish(new RegisterNode (typeof(TowerNavigationChannel.TowerGameMetaScreen).Name, null));
            bus.Publish(new RegisterNode (typeof(MagicShopMetaScreen).Name, null));
            bus.Publish(new RegisterNode (typeof(GameStartMetaScreen).Name, null));
			bus.Publish(new RegisterNode (typeof(GameEndMetaScreen).Name, null));
			bus.Publish(new RegisterNode (typeof(DashboardEventPopupMetaScreen).Name, null));
            bus.Publish(new RegisterNode (typeof(NewGameShopMetaScreen).Name, null));
            // From here on each screen name gets a fresh node instance, created on every Setup
            // call.
            bus.Publish(new RegisterNode (typeof(SplashScreenLoaderScreen).Name, new SplashScreenLoaderNode()));
            bus.Publish(new RegisterNode(typeof(TowerNavigationChannel.TowerScreen).Name, new TowerNode()));
            bus.Publish(new RegisterNode (typeof(MenuBarScreen).Name, new MenuBarNode()));
            bus.Publish(new RegisterNode(typeof(TowerNavigationChannel.GameScreen).Name, new GameTowerNode()));
			bus.Publish(new RegisterNode (typeof(GameResultsScreen).Name, new GameResultsNode()));
			// RateUsScreen is paired with RateUsAfterWelcomeGiftNode, not with a node of matching
			// name.
			bus.Publish (new RegisterNode (typeof(RateUsScreen).Name, new RateUsAfterWelcomeGiftNode ()));
            bus.Publish(new RegisterNode (typeof(FTUEScreen).Name, new FTUENode()));
            bus.Publish(new RegisterNode (typeof(NaggingScreen).Name, new NaggingScreenNode()));
            bus.Publish(new RegisterNode (typeof(NewLeaderboardMenuScreen).Name, new NewLeaderboardMenuNode()));
            bus.Publish(new RegisterNode (typeof(TowerNavigationChannel.TowerLeaderboardScreen).Name, new TowerLeaderboardNode()));
            bus.Publish(new RegisterNode (typeof(QuitMenuScreen).Name, new QuitMenuNode()));
            bus.Publish(new RegisterNode (typeof(MagicShopScreen).Name, new MagicShopNode()));
            bus.Publish(new RegisterNode (typeof(NewGameShopScreen).Name, new NewGameShopNode()));
            bus.Publish(new RegisterNode (typeof(UpsaleShopScreen).Name, new UpsaleShopNode()));
            bus.Publish(new RegisterNode (typeof(SinglePlayerNavigationChannel.AchievementScreen).Name, new AchievementNode()));
            // Type.Name drops the containing type, so this registers under the plain string
            // MyAccountScreen. That is also the name of the MyAccountScreen built with a
            // ScreenType and a bool in the application-start sequence, a constructor that
            // SinglePlayerNavigationChannel.MyAccountScreen does not have.
            bus.Publish(new RegisterNode (typeof(SinglePlayerNavigationChannel.MyAccountScreen).Name, new MyAccount.MyAccountNode()));
			bus.Publish(new RegisterNode (typeof(LostConnectionScreen).Name, new LostConnection.LostConnectionNode()));
			bus.Publish(new RegisterNode (typeof(UniqueActiveSessionScreen).Name, new UniqueActiveSession.UniqueActiveSessionNode()));
            bus.Publish(new RegisterNode (typeof(SinglePlayerNavigationChannel.MyStatsScreen).Name, new MyStats.MyStatsNode()));

            bus.Publish(new RegisterNode (typeof(SinglePlayerNavigationChannel.SendUsFeedbackScreen).Name, new SendFeedback.SendUsFeedbackNode()));

            bus.Publish(new RegisterNode (typeof(GiftScreen).Name, new GiftModalNode()));
            bus.Publish(new RegisterNode (typeof(WelcomeGiftScreen).Name, new WelcomeGiftModalNode()));

            bus.Publish(new RegisterNode (typeof(TowerTransitionRoundStartScreen).Name, new TournamentStartTransitionNode()));
            bus.Publish(new RegisterNode (typeof(TowerTransitionRoundEndScreen).Name, new TournamentEndTransitionNode()));


            bus.Publish(new RegisterNode(typeof(TowerNavigationChannel.ExtendedMenuScreen).Name, new Tower.Menu.ExtendedMenuNode()));
            bus.Publish(new RegisterNode(typeof(ReshuffleShopScreen).Name, new ReshuffleShopNode()));
            bus.Publish(new RegisterNode (typeof(DashboardEventPopupScreen).Name, new DashboardEventPopupNode()));
            bus.Publish(new RegisterNode (typeof(TowerNavigationChannel.WelcomePackageScreen).Name, new WelcomePackageNode()));

            bus.Publish(new RegisterNode(typeof(TowerNavigationChannel.ExtendedSettingsScreen).Name, new Tower.Menu.ExtendedSettingsNode()));

            bus.Publish(new RegisterNode (typeof(TowerNavigationChannel.FacebookSessionExpiredScreen).Name, new FacebookSessionExpiredNode()));

        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so a caller's changes alter the flow this
        /// object holds.
        /// </summary>
        public Dictionary<string, MHScreen[]> GetScreens()
        {
            return screenFlow;
        }
    }
}
