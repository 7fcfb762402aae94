/*
 * Defines the game's navigation layout. The constructor fills a dictionary that maps each
 * meta-screen name to the ordered array of screens it expands into. Setup publishes one
 * RegisterNode event per screen name, pairing it with a node object or null, and GetScreens hands
 * the dictionary out. Both tables are keyed by nameof strings, so a screen in a flow array and the
 * node registered for it are linked only by matching type names. Setup neither reads nor changes
 * the dictionary, so the two parts stay independent.
 */
using System.Collections.Generic;
using static AlraVex.DrabeLia;
using AlraVex;
using Jalbelio.Events;
using Jalbelio.Navigation;

namespace AlraVex
{
	public class CHA1ScreenFlow : IScreenFlow
	{
		/// <summary>
		/// Keys are nameof strings of screen types. Each array keeps the order written below. The
		/// screen objects are created once per CHA1ScreenFlow, so a caller that reads the same key
		/// twice gets the same instances.
		/// </summary>
		Dictionary<string, MHScreen[]> screenFlow;

		public CHA1ScreenFlow()
		{
			// Dictionary.Add throws ArgumentException on a repeated key, so a second entry for an
			// existing name fails in the constructor instead of replacing the first.
			screenFlow = new Dictionary<string, MHScreen[]>();
			// Startup runs the splash loader, then TournamentBeforeMetaScreen, then
			// TournamentMetaScreen. Both of the last two are keys further down, so an entry can
			// name another meta screen that has its own array.
			screenFlow.Add(nameof(ApplicationStartMetaScreen), new MHScreen[] {
				new SplashScreenLoaderScreen(),
				new TournamentBeforeMetaScreen(),
				new TournamentMetaScreen() 
			});
			// The cross-promo entry gets XPromoArgs with fromFlow set to true. Only the last entry
			// here uses ScreenType.Screen; the others before it are Modal, except
			// MainMenuMetaScreen, which expands through its own key below.
			screenFlow.Add(nameof(TournamentBeforeMetaScreen), new MHScreen[] { 
				new CrossPromo.XPromoInterstitialScreen(Jalbelio.Navigation.Manager.ScreenType.Modal,
					new CrossPromo.XPromoArgs{
						placementZone=CrossPromo.RalraLio.PlacementZone.INTERSTITIAL_BEFORE_NAGGING,
						fromFlow=true}),
				new NaggingScreen(Manager.ScreenType.Modal),
				new LeaderboardRewardScreen(Manager.ScreenType.Modal),
				new MainMenuMetaScreen(),
				new QuestsScreen(Manager.ScreenType.Modal),
				new FTUEScreen(Manager.ScreenType.Modal),
				new PracticeGameScreen(Manager.ScreenType.Screen)
			});
			// After a win, the only step is straight back into TournamentMetaScreen's array.
			screenFlow.Add(nameof(AfterWinTournamentMetaScreen), new MHScreen[] { new TournamentMetaScreen() });
			// WelcomeGiftScreen takes null as its second argument here, as it does in the
			// GameEndMetaScreen and MainMenuMetaScreen flows.
			screenFlow.Add(nameof(AfterLoseTournamentMetaScreen), new MHScreen[] {
				new WelcomeGiftScreen(Manager.ScreenType.Modal, null), 
				new RateUsScreen(Manager.ScreenType.Modal), 
				new LeaderboardRewardScreen(Manager.ScreenType.Modal), 
				new LeaderboardTournamentScreen(Manager.ScreenType.Modal),
				new TournamentMetaScreen()
			});
			// This is the only place LeaderboardTournamentScreen gets the extra true argument;
			// every other flow uses the one-argument form.
			screenFlow.Add(nameof(AfterMenuLeaderboardMetaScreen), new MHScreen[] { 
				new LeaderboardRewardScreen(Manager.ScreenType.Modal),
				new LeaderboardTournamentScreen(Manager.ScreenType.Modal, true),
				new TournamentMetaScreen()
			});
			// Three modal steps come before the round, which is the one entry created with
			// ScreenType.Screen.
			screenFlow.Add(nameof(TournamentMetaScreen), new MHScreen[] {
				new TournamentStartScreen(Manager.ScreenType.Modal),
				new KeepMultiplierShopScreen(Manager.ScreenType.Modal),
				new TournamentTreeScreen(Manager.ScreenType.Modal),
				new TournamentRoundScreen(Manager.ScreenType.Screen)
			});
			// Like the after-lose and after-menu-leaderboard flows, this one ends in
			// TournamentMetaScreen, so each of them leads back into the tournament array above.
			screenFlow.Add(nameof(TournamentWinMetaScreen), new MHScreen[] {
				new TournamentTreeEndTransitionScreen(Manager.ScreenType.Modal),
				new TournamentWinTransitionScreen(Manager.ScreenType.Modal),
				new LeaderboardRewardScreen(Manager.ScreenType.Modal),
				new LeaderboardTournamentScreen(Manager.ScreenType.Modal),
				new TournamentMetaScreen()
			});
			screenFlow.Add(nameof(TournamentLoseMetaScreen), new MHScreen[] { new LeaderboardTournamentScreen(Manager.ScreenType.Modal) });
			screenFlow.Add(nameof(MagicShopMetaScreen), new MHScreen[] { new MagicShopScreen(Manager.ScreenType.Modal) });
			screenFlow.Add(nameof(GameStartMetaScreen), new MHScreen[] { new GameStartScreen(Manager.ScreenType.Modal) });
			// The key here is NarrowLossShopScreen itself rather than a meta screen, and the array
			// holds one instance of that same type. DebugModalScreen below follows the same
			// pattern, using ScreenType.Popup.
			screenFlow.Add(nameof(NarrowLossShopScreen), new MHScreen[] { new NarrowLossShopScreen(Manager.ScreenType.Modal) });
			screenFlow.Add(nameof(GameEndMetaScreen), new MHScreen[] { 
				new FourKingsAnimationScreen(Manager.ScreenType.Modal),
				new GameResultsScreen(Manager.ScreenType.Modal),
				new WelcomeGiftScreen(Manager.ScreenType.Modal, null),
				new RateUsScreen(Manager.ScreenType.Modal),
				new AfterPracticeScreen(Manager.ScreenType.Modal)
			});
			// Compared with TournamentMetaScreen, this goes straight to the round screen without
			// the start, shop and tree modals. Setup registers it with a
			// PracticeTournamentStartScreenNode instead of null.
			screenFlow.Add(nameof(TournamentNoTreeMetaScreen), new MHScreen[] { new TournamentRoundScreen(Manager.ScreenType.Screen) });
			screenFlow.Add(nameof(MainMenuMetaScreen), new MHScreen[] {
				new WelcomeGiftScreen(Manager.ScreenType.Modal, null),
				new MainMenuScreen(Manager.ScreenType.Screen)
			});
			screenFlow.Add(nameof(DebugModalScreen), new MHScreen[] {
				new DebugModalScreen(Manager.ScreenType.Popup),
			});
		}

		public void Setup(Manager nav, IEventBus bus)
		{
			// ApplicationRoot is not a key in the flow dictionary but still gets a node.
			// StartNavigation opens it for MainScreen.Tournament.
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(ApplicationRoot), new ApplicationRootNode()));
			// The meta-screen names from here down to AfterMenuLeaderboardMetaScreen are
			// registered with a null node, except TournamentNoTreeMetaScreen.
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(ApplicationStartMetaScreen), null));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(TournamentBeforeMetaScreen), null));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(TournamentWinMetaScreen), null));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(TournamentLoseMetaScreen), null));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(TournamentMetaScreen), null));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(MagicShopMetaScreen), null));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(GameStartMetaScreen), null));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(GameEndMetaScreen), null));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(TournamentNoTreeMetaScreen), new PracticeTournamentStartScreenNode()));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(MainMenuMetaScreen), null));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(AfterWinTournamentMetaScreen), null));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(AfterLoseTournamentMetaScreen), null));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(AfterMenuLeaderboardMetaScreen), null));

			// Core screens

			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(TournamentRoundScreen), new GameNode()));
			// TournamentTreeNode is registered twice: with no argument here, and with true under
			// TournamentTreeEndTransitionScreen just below.
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(TournamentTreeScreen), new TournamentTreeNode()));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(TournamentStartScreen), new TournamentStartScreenNode()));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(TournamentTreeEndTransitionScreen), new TournamentTreeNode(true)));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(TournamentWinTransitionScreen), new TournamentWinTransitionNode()));
			// LeaderboardWinScreen and LeaderboardLoseScreen get nodes even though no flow array
			// above lists them.
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(LeaderboardWinScreen), new LeaderboardWinNode()));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(LeaderboardLoseScreen), new LeaderboardLoseNode()));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(MagicShopScreen), new MagicShopNode()));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(NarrowLossShopScreen), new NarrowLossShopNode()));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(GameStartScreen), new GameStartNode()));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(GameResultsScreen), new GameResultsNode()));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(MainMenuScreen), new MainMenuNode()));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(NaggingScreen), new NaggingScreenNode()));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(LeaderboardRewardScreen), new Jalbelio.Leaderboard.LeaderboardTournamentRewardNode()));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(RateUsScreen), new Jalbelio.Tower.RateUsAfterWelcomeGiftNode()));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(FTUEScreen), new FTUENode()));
			// FTUENode is likewise reused with a true argument under a second name.
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(FTUEScreenAfterFTUE), new FTUENode(true)));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(PracticeGameScreen), new PracticeGameNode()));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(AfterPracticeScreen), new AfterPracticeNode()));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(SplashScreenLoaderScreen), new SplashScreenLoaderNode()));

			// Additional screens
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(FourKingsAnimationScreen), new FourKingsAnimationNode()));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(QuestsScreen), new QuestsNode()));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(DebugModalScreen), new DebugModalNode()));

			//Quits
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(QuitScreen), new QuitScreenNode()));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(QuitMenuScreen), new QuitMenuNode()));

			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(ConvertDuringRoundScreen), new ConvertDuringRoundNode()));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(QuestsV2Screen), new QuestsV2Node()));
			// nameof yields only the final identifier, so this name is registered as
			// SettingsScreen, without the SinglePlayerNavigationChannel prefix. The same holds for
			// WelcomePackageScreen and SendUsFeedbackScreen.
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(Jalbelio.Tower.SinglePlayerNavigationChannel.SettingsScreen), new SettingsMenuNode()));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(GiftScreen), new GiftModalNode()));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(WelcomeGiftScreen), new WelcomeGiftModalNode()));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(LeaderboardTournamentScreen), new LeaderboardTournamentNode()));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(Jalbelio.Tower.TowerNavigationChannel.WelcomePackageScreen), new Jalbelio.Tower.WelcomePackageNode()));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(KeepMultiplierShopScreen), new KeepMultiplierShopNode()));
			bus.Publish(new Jalbelio.Events.StickyChannel.RegisterNode(nameof(Jalbelio.Tower.SinglePlayerNavigationChannel.SendUsFeedbackScreen), new Jalbelio.SendFeedback.SendUsFeedbackNode()));
		}

		/// <summary>
		/// Returns the field itself rather than a copy, so a caller that changes the dictionary
		/// changes what later calls return.
		/// </summary>
		public Dictionary<string, MHScreen[]> GetScreens()
		{
			return screenFlow;
		}
	}
}
