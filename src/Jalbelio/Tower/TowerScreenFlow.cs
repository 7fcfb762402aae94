/*
 * Builds a fixed table that maps meta-screen type names to arrays of screen instances. Setup then
 * publishes StickyChannel.RegisterNode events that pair screen type names with navigation nodes.
 * The constructor fills the table once, and GetScreens hands back that same dictionary and its
 * arrays rather than copies, so a caller that changes them changes what later callers see. Both
 * parts key on typeof(...).Name, the short type name without namespace or enclosing type. Setup
 * registers each of the eight meta-screen keys in the table with a null node and gives concrete
 * screens node instances.
 */
using System;
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Navigation;
using static AlraVex.DrabeLia;
using static Jalbelio.Tower.Basement.BasementNavigationChannel;
using static Jalbelio.Tower.TowerNavigationChannel;
using CrossPromo;

namespace Jalbelio.Tower
{
    public class TowerScreenFlow : BelriLin, IScreenFlow
    {
        /// <summary>
        /// Keyed by short type name. Dictionary.Add throws ArgumentException if two entries share a
        /// name, so each meta-screen type can appear only once in this table.
        /// </summary>
        private Dictionary<string, MHScreen[]> screenFlow;
        
        public TowerScreenFlow()
        {
            screenFlow = new Dictionary<string, MHScreen[]>();
            // The startup flow holds seven entries that mix full screens and modals.
            // MyAccountScreen gets an extra true argument, and the cross-promo interstitial is
            // built with the start-of-app placement zone and fromFlow set.
            screenFlow.Add(typeof(ApplicationStartMetaScreen).Name,
                    new MHScreen[]{
                        new SplashScreenLoaderScreen(Manager.ScreenType.Screen),
                        new NaggingScreen(Manager.ScreenType.Screen),
                        new MyAccountScreen(Manager.ScreenType.Screen, true),
                        new XPromoInterstitialScreen(Manager.ScreenType.Modal, new XPromoArgs
                        {
                            placementZone = CrossPromo.RalraLio.PlacementZone.INTERSTITIAL_START_APP,
                            fromFlow = true
                        }),
                        new NewLeaderboardMenuScreen(Manager.ScreenType.Modal),
                        new UpgradeScreen(Manager.ScreenType.Modal),
                        new TowerScreen(Manager.ScreenType.Screen),
                    });
            // The in-game flow holds one full screen, GameScreen.
            screenFlow.Add(typeof(TowerGameMetaScreen).Name,
                    new MHScreen[]{
                        new GameScreen(Manager.ScreenType.Screen)
                    });
            // The round-start flow contains only modals. DashboardEventPopupScreen and
            // TransitionPopup also appear under DashboardEventPopupMetaScreen, but as separate
            // instances, because each array constructs its own objects.
            screenFlow.Add(typeof(GameStartMetaScreen).Name,
                    new MHScreen[]{
                        new FacebookSessionExpiredScreen(Manager.ScreenType.Modal),
                        new RateUsScreen(Manager.ScreenType.Modal),
                        new DashboardEventPopupScreen(Manager.ScreenType.Modal),
                        new TransitionPopup(Manager.ScreenType.Modal),
                        new TowerTransitionRoundStartScreen(Manager.ScreenType.Modal)
                    });
            // The round-end flow reuses the NewLeaderboardMenuScreen, UpgradeScreen and
            // XPromoInterstitialScreen types from the startup flow as new instances. Here the
            // interstitial takes the after-round placement zone instead of the start-of-app one.
            screenFlow.Add(typeof(GameEndMetaScreen).Name,
                    new MHScreen[]{
                        new WelcomeGiftScreen(Manager.ScreenType.Modal),
                        new TowerTransitionRoundEndScreen(Manager.ScreenType.Modal),
                        new TowerLeaderboardScreen(Manager.ScreenType.Modal),
                        new XPromoInterstitialScreen(Manager.ScreenType.Modal, new XPromoArgs
                        {
                            placementZone = CrossPromo.RalraLio.PlacementZone.INTERSTITIAL_AFTER_ROUND,
                            fromFlow = true
                        }),
                        new NewLeaderboardMenuScreen(Manager.ScreenType.Modal),
                        new UpgradeScreen(Manager.ScreenType.Modal)
                    });
            // This shop flow and the two shop flows below it each contain exactly two modal
            // screens and no full screen.
            screenFlow.Add(typeof(MagicShopMetaScreen).Name,
                    new MHScreen[]{
                        new MagicShopScreen(Manager.ScreenType.Modal),
                        new UpsaleShopScreen(Manager.ScreenType.Modal)
                    });
            screenFlow.Add(typeof(DashboardEventPopupMetaScreen).Name,
                    new MHScreen[]{
                        new DashboardEventPopupScreen(Manager.ScreenType.Modal),
                        new TransitionPopup(Manager.ScreenType.Modal),
                    });
            screenFlow.Add(typeof(PowerShopMetaScreen).Name,
                    new MHScreen[]{
                        new PowerShopScreen(Manager.ScreenType.Modal),
                        new SecondPowerShopScreen(Manager.ScreenType.Modal)
                    });
            screenFlow.Add(typeof(NewGameShopMetaScreen).Name,
                    new MHScreen[]{
                        new NewGameShopScreen(Manager.ScreenType.Modal),
                        new SecondNewGameShopScreen(Manager.ScreenType.Modal)
                    });
        }
		/// <summary>
		/// Publishes one RegisterNode event per screen type name on the given bus, in the order
		/// listed. Several keys here, such as MenuBarScreen, QuitMenuScreen and the basement
		/// screens, are not in the flow table, so a screen can have a node without belonging to any
		/// flow.
		/// </summary>
		public void Setup(Jalbelio.Navigation.Manager nav, IEventBus bus)
		{
			// The root screen gets TowerRootNode and is not itself a key of the flow table.
			bus.Publish(new StickyChannel.RegisterNode(typeof(ApplicationRootScreen).Name, new TowerRootNode()));
			// The eight meta-screen keys of the flow table follow, each registered with a null
			// node rather than a node instance.
			bus.Publish(new StickyChannel.RegisterNode(typeof(ApplicationStartMetaScreen).Name, null));
			bus.Publish(new StickyChannel.RegisterNode(typeof(TowerGameMetaScreen).Name, null));
			bus.Publish(new StickyChannel.RegisterNode(typeof(MagicShopMetaScreen).Name, null));
			bus.Publish(new StickyChannel.RegisterNode(typeof(GameStartMetaScreen).Name, null));
			bus.Publish(new StickyChannel.RegisterNode(typeof(GameEndMetaScreen).Name, null));
			bus.Publish(new StickyChannel.RegisterNode(typeof(DashboardEventPopupMetaScreen).Name, null));
			bus.Publish(new StickyChannel.RegisterNode(typeof(PowerShopMetaScreen).Name, null));
			bus.Publish(new StickyChannel.RegisterNode(typeof(NewGameShopMetaScreen).Name, null));
			// From here on, each concrete screen name is paired with a newly constructed node.
			bus.Publish(new StickyChannel.RegisterNode(typeof(SplashScreenLoaderScreen).Name, new SplashScreenLoaderNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(TowerScreen).Name, new TowerNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(MenuBarScreen).Name, new MenuBarNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(GameScreen).Name, new GameTowerNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(GameResultsScreen).Name, new GameResultsNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(RateUsScreen).Name, new RateUsAfterWelcomeGiftNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(FTUEScreen).Name, new FTUENode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(NaggingScreen).Name, new NaggingScreenNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(NewLeaderboardMenuScreen).Name, new NewLeaderboardMenuNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(DetectiveMagicScreen).Name, new DetectiveMagicNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(DetectiveMagicFTUEScreen).Name, new DetectiveMagicFTUENode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(TowerLeaderboardScreen).Name, new TowerLeaderboardNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(QuitMenuScreen).Name, new QuitMenuNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(MagicShopScreen).Name, new MagicShopNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(NewGameShopScreen).Name, new NewGameShopNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(UpsaleShopScreen).Name, new UpsaleShopNode()));
			// Qualifying a nested type picks the type at compile time, but the event still
			// receives only its short Name, here "AchievementScreen".
			bus.Publish(new StickyChannel.RegisterNode(typeof(SinglePlayerNavigationChannel.AchievementScreen).Name, new Jalbelio.Navigation.AchievementNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(SinglePlayerNavigationChannel.MyAccountScreen).Name, new Jalbelio.MyAccount.MyAccountNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(LostConnectionScreen).Name, new Jalbelio.LostConnection.LostConnectionNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(UniqueActiveSessionScreen).Name, new Jalbelio.UniqueActiveSession.UniqueActiveSessionNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(SinglePlayerNavigationChannel.MyStatsScreen).Name, new Jalbelio.MyStats.MyStatsNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(SinglePlayerNavigationChannel.SendUsFeedbackScreen).Name, new Jalbelio.SendFeedback.SendUsFeedbackNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(GiftScreen).Name, new GiftModalNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(WelcomeGiftScreen).Name, new WelcomeGiftModalNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(TowerTransitionRoundStartScreen).Name, new TournamentStartTransitionNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(TowerTransitionRoundEndScreen).Name, new TournamentEndTransitionNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(ExtendedMenuScreen).Name, new Jalbelio.Tower.Menu.ExtendedMenuNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(ReshuffleShopScreen).Name, new ReshuffleShopNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(DashboardEventPopupScreen).Name, new DashboardEventPopupNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(WelcomePackageScreen).Name, new WelcomePackageNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(InventoryScreen).Name, new Jalbelio.Tower.Basement.BasementInventoryNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(InventoryPopupScreen).Name, new Jalbelio.Tower.Basement.BasementInventoryPopupNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(ScrapsInfoPopupScreen).Name, new Jalbelio.Tower.Basement.ScrapsInfoPopupNode()));
			// The basement UpgradeScreen is written fully qualified, yet its key is the bare
			// string "UpgradeScreen", which any type of that name would also produce. The basement
			// TransitionPopup below follows the same pattern.
			bus.Publish(new StickyChannel.RegisterNode(typeof(Jalbelio.Tower.Basement.BasementNavigationChannel.UpgradeScreen).Name, new Jalbelio.Tower.Basement.BasementUpgradeNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(ExtendedSettingsScreen).Name, new Jalbelio.Tower.Menu.ExtendedSettingsNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(Jalbelio.Tower.Basement.BasementNavigationChannel.TransitionPopup).Name, new Jalbelio.Tower.Basement.BasementTransitionPopupNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(RewardScreen).Name, new Jalbelio.Tower.Basement.BasementRewardNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(PowerShopScreen).Name, new Jalbelio.Tower.Basement.Shop.PowerShopNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(SecondPowerShopScreen).Name, new Jalbelio.Tower.Basement.Shop.SecondPowerShopNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(Jalbelio.Tower.Basement.BasementNavigationChannel.TutorialPopup).Name, new Jalbelio.Tower.Basement.BasementTutorialPopupNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(FacebookSessionExpiredScreen).Name, new FacebookSessionExpiredNode()));
			// SecondNewGameShopScreen, the second screen of the new-game shop flow, is bound to
			// SecondReshuffleShopNode.
			bus.Publish(new StickyChannel.RegisterNode(typeof(SecondNewGameShopScreen).Name, new Jalbelio.Tower.Basement.Shop.SecondReshuffleShopNode()));
		}
        /// <summary>
        /// Returns the dictionary built in the constructor itself, so every call yields the same
        /// instance.
        /// </summary>
        public Dictionary<String, MHScreen[]> GetScreens()
        {
            return screenFlow;
        }
    }
}
