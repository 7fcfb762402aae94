/*
 * Declares each navigable screen as its own nested class of a GameEvent subclass, so a screen is
 * identified by its type. Every class only chains to a base constructor: ApplicationRoot chains to
 * RootScreen and the rest chain to MHScreen, passing a boolean first and, in overloads, a
 * ScreenType. Some overloads also accept an optional object that is written into the inherited
 * args member after the base constructor returns. The classes declare no fields, so two screens
 * with identical constructors differ only by type. The using static directive lets static members
 * and nested types of Manager be named without qualification.
 */
using static Jalbelio.Navigation.Manager;
using Jalbelio.Events;

namespace AlraVex
{
	/// <summary>
	/// Each nested class names one navigable screen and is referenced as
	/// DrabeLia.&lt;Name&gt;. Meta screens pass true as the first base argument and
	/// ordinary screens pass false; the two Tower transition screens are the exception.
	/// </summary>
	public class DrabeLia : GameEvent
	{
		/// <summary>
		/// ApplicationRoot is the one class built on RootScreen rather than MHScreen, and it has
		/// only a parameterless constructor, which passes false.
		/// </summary>
		public class ApplicationRoot : RootScreen { public ApplicationRoot() : base( false ){} }

		//META SCREENS
		public class ApplicationStartMetaScreen : MHScreen { public ApplicationStartMetaScreen() : base( true ){} }
		/// <summary>
		/// The meta screens in this group declare only a parameterless constructor, so each always
		/// passes true and cannot be given a ScreenType or args; new
		/// DrabeLia.GameStartMetaScreen(typeValue) would not compile.
		/// </summary>
		public class TournamentBeforeMetaScreen : MHScreen { public TournamentBeforeMetaScreen() : base( true ){} }
		public class XpromoMetaScreen : MHScreen { public XpromoMetaScreen() : base( true ){} }
		public class TournamentMetaScreen : MHScreen { public TournamentMetaScreen() : base( true ){} }
		public class TournamentWinMetaScreen : MHScreen { public TournamentWinMetaScreen() : base( true ){} }
		public class TournamentLoseMetaScreen : MHScreen { public TournamentLoseMetaScreen() : base( true ){} }
		public class MagicShopMetaScreen : MHScreen { public MagicShopMetaScreen() : base( true ){} }
		public class GameStartMetaScreen : MHScreen { public GameStartMetaScreen() : base( true ) { } }
		public class GameEndMetaScreen : MHScreen { public GameEndMetaScreen() : base( true ) { } }
		public class TournamentNoTreeMetaScreen : MHScreen { public TournamentNoTreeMetaScreen() : base( true ) { } }
		public class MainMenuMetaScreen : MHScreen { public MainMenuMetaScreen() : base( true ) { } }
		public class AfterWinTournamentMetaScreen : MHScreen { public AfterWinTournamentMetaScreen() : base( true ) { } }
		public class AfterLoseTournamentMetaScreen : MHScreen { public AfterLoseTournamentMetaScreen() : base( true ) { } }
		public class AfterMenuLeaderboardMetaScreen : MHScreen { public AfterMenuLeaderboardMetaScreen() : base( true ) { } }

		//SCREENS
		public class TournamentStartScreen : MHScreen
		{
			/// <summary>
			/// Ordinary screens follow this pair: the parameterless constructor passes only false
			/// and leaves the screen type to whatever the one-argument base constructor sets, while
			/// the overload forwards the caller's ScreenType unchanged with no check here.
			/// </summary>
			public TournamentStartScreen() : base( false ){}
			public TournamentStartScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class TournamentRoundScreen : MHScreen
		{
			public TournamentRoundScreen() : base( false ){}
			public TournamentRoundScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class GameStartScreen : MHScreen
		{
			public GameStartScreen() : base( false ){}
			public GameStartScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class GameResultsScreen : MHScreen
		{
			public GameResultsScreen() : base( false ){}
			public GameResultsScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class TournamentCooldownScreen : MHScreen
		{
			public TournamentCooldownScreen() : base( false ){}
			public TournamentCooldownScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class TournamentTreeScreen : MHScreen
		{
			public TournamentTreeScreen() : base( false ){}
			public TournamentTreeScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class TournamentTreeEndTransitionScreen : MHScreen
		{
			public TournamentTreeEndTransitionScreen() : base( false ){}
			public TournamentTreeEndTransitionScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class MagicShopScreen : MHScreen
		{
			public MagicShopScreen() : base( false ){}
			public MagicShopScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class NarrowLossShopScreen : MHScreen
		{
			public NarrowLossShopScreen() : base( false ){}
			public NarrowLossShopScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class TournamentWinScreen : MHScreen
		{
			public TournamentWinScreen() : base( false ){}
			public TournamentWinScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class TournamentWinTransitionScreen : MHScreen
		{
			public TournamentWinTransitionScreen() : base( false ){}
			public TournamentWinTransitionScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class LeaderboardWinScreen : MHScreen
		{
			public LeaderboardWinScreen() : base( false ){}
			public LeaderboardWinScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class LeaderboardLoseScreen : MHScreen
		{
			public LeaderboardLoseScreen() : base( false ){}
			public LeaderboardLoseScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class FacebookExampleScreen : MHScreen
		{
			public FacebookExampleScreen() : base( false ){}
			public FacebookExampleScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class MainMenuScreen : MHScreen
		{
			public MainMenuScreen() : base( false ){}
			public MainMenuScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class NaggingScreen : MHScreen
		{
			public NaggingScreen() : base( false ){}
			public NaggingScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class LeaderboardRewardScreen : MHScreen
		{
			public LeaderboardRewardScreen() : base( false ){}
			public LeaderboardRewardScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class RateUsScreen : MHScreen
		{
			public RateUsScreen() : base( false ){}
			public RateUsScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class FTUEScreen : MHScreen
		{
			public FTUEScreen() : base( false ){}
			public FTUEScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class PracticeGameScreen : MHScreen
		{
			public PracticeGameScreen() : base( false ){}
			public PracticeGameScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class AfterPracticeScreen : MHScreen
		{
			public AfterPracticeScreen() : base( false ){}
			public AfterPracticeScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		/// <summary>
		/// FTUEScreenAfterFTUE has the same constructors as FTUEScreen, so only the class identity
		/// separates the two.
		/// </summary>
		public class FTUEScreenAfterFTUE : MHScreen
		{
			public FTUEScreenAfterFTUE() : base( false ){}
			public FTUEScreenAfterFTUE( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class SplashScreenLoaderScreen : MHScreen
		{
			public SplashScreenLoaderScreen() : base( false ){}
			public SplashScreenLoaderScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class FourKingsAnimationScreen : MHScreen
		{
			public FourKingsAnimationScreen() : base( false ){}
			public FourKingsAnimationScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class QuestsScreen : MHScreen
		{
			public QuestsScreen() : base( false ){}
			public QuestsScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class DebugModalScreen : MHScreen
		{
			public DebugModalScreen() : base( false ){}
			public DebugModalScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class QuitScreen : MHScreen
		{
			public QuitScreen() : base( false ){}
			public QuitScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class QuitMenuScreen : MHScreen
		{
			public QuitMenuScreen() : base( false ){}
			public QuitMenuScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		
		public class ConvertDuringRoundScreen : MHScreen
		{
			public ConvertDuringRoundScreen() : base( false ){}
			public ConvertDuringRoundScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class QuestsV2Screen : MHScreen
		{
			public QuestsV2Screen() : base( false ){}
			public QuestsV2Screen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class LeaderboardTournamentScreen : MHScreen
		{
			public LeaderboardTournamentScreen() : base( false ){}
			/// <summary>
			/// Because this overload and the next both exist, LeaderboardTournamentScreen is the
			/// only class with one ScreenType constructor that leaves args untouched and another
			/// that sets it.
			/// </summary>
			public LeaderboardTournamentScreen( ScreenType _screenType ) : base( false, _screenType ) {}
			/// <summary>
			/// When it is called with a single ScreenType, C# binds to the one-parameter overload
			/// above because that overload needs no default argument, so args keeps whatever the
			/// base set. This overload runs only when a second argument is written, even an
			/// explicit null.
			/// </summary>
			public LeaderboardTournamentScreen( ScreenType _screenType, object args = null ) : base( false, _screenType )
			{
				// The body runs after base( false, _screenType ) has completed, so the base
				// constructor cannot observe the value passed here.
				this.args = args;
			}
		}
		
		public class AchievementScreen : MHScreen
		{
			public AchievementScreen() : base( false ){}
			public AchievementScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		
		public class MyStatsScreen : MHScreen
		{
			public MyStatsScreen() : base( false ){}
			public MyStatsScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class SendUsFeedbackScreen : MHScreen
		{
			public SendUsFeedbackScreen() : base( false ){}
			public SendUsFeedbackScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class NewGameShopScreen : MHScreen
		{
			public NewGameShopScreen() : base( false ){}
			public NewGameShopScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class UpsaleShopScreen : MHScreen
		{
			public UpsaleShopScreen() : base( false ){}
			public UpsaleShopScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class NewGameMenuScreen : MHScreen
		{
			public NewGameMenuScreen() : base( false ){}
			public NewGameMenuScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class NewLeaderboardMenuScreen : MHScreen
		{
			public NewLeaderboardMenuScreen() : base( false ){}
			public NewLeaderboardMenuScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class MenuBarScreen : MHScreen
		{
			public MenuBarScreen() : base( false ){}
			public MenuBarScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class LostConnectionScreen : MHScreen
		{
			public LostConnectionScreen() : base( false ){}
			/// <summary>
			/// LostConnectionScreen has no single-ScreenType overload, so a call with only a
			/// ScreenType lands here and assigns null to args from the default.
			/// </summary>
			public LostConnectionScreen( ScreenType _screenType, object args = null ) : base( false, _screenType )
			{
				this.args = args;
			}
		}
		public class MyAccountScreen : MHScreen
		{
			public MyAccountScreen() : base( false ){}
			/// <summary>
			/// Same shape as LostConnectionScreen: omitting the second argument stores null in
			/// args.
			/// </summary>
			public MyAccountScreen( ScreenType _screenType, object args = null ) : base( false, _screenType )
			{
				this.args = args;
			}
		}
		
		public class UniqueActiveSessionScreen : MHScreen
		{
			public UniqueActiveSessionScreen() : base( false ){}
			/// <summary>
			/// This constructor also stores the optional object in args, so any code that reads
			/// args for this screen gets null when the argument was omitted.
			/// </summary>
			public UniqueActiveSessionScreen( ScreenType _screenType, object args = null ) : base( false, _screenType ) 
			{
				this.args = args;
			}
		}
		
		public class GiftScreen : MHScreen
		{
			public GiftScreen() : base( false ){}
			/// <summary>
			/// GiftScreen and WelcomeGiftScreen below share this pattern, so each can be built
			/// without a payload and then holds null in args.
			/// </summary>
			public GiftScreen( ScreenType _screenType, object args = null ) : base( false, _screenType )
			{
				this.args = args;
			}
		}
		public class WelcomeGiftScreen : MHScreen
		{
			public WelcomeGiftScreen() : base( false ){}
			public WelcomeGiftScreen( ScreenType _screenType, object args = null ) : base( false, _screenType )
			{
				this.args = args;
			}
		}
		public class ReshuffleShopScreen : MHScreen
		{
			public ReshuffleShopScreen() : base( false ){}
			/// <summary>
			/// ReshuffleShopScreen and SecondNewGameShopScreen have no args overload, so a payload
			/// cannot be attached to them through these constructors.
			/// </summary>
			public ReshuffleShopScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class SecondNewGameShopScreen : MHScreen
		{
			public SecondNewGameShopScreen() : base( false ){}
			public SecondNewGameShopScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class DashboardEventPopupScreen : MHScreen
		{
			public DashboardEventPopupScreen() : base( false ){}
			/// <summary>
			/// The ordinary popup passes false in both constructors, while its meta counterpart
			/// below passes true in both.
			/// </summary>
			public DashboardEventPopupScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class DashboardEventPopupMetaScreen : MHScreen
		{
			public DashboardEventPopupMetaScreen() : base( true ){}
			/// <summary>
			/// This is the only class here that passes true together with a ScreenType, forwarding
			/// base( true, _screenType ).
			/// </summary>
			public DashboardEventPopupMetaScreen( ScreenType _screenType ) : base( true, _screenType ) {}
		}
		
		
		public class NewGameShopMetaScreen : MHScreen 
		{ 
			/// <summary>
			/// NewGameShopMetaScreen sits outside the meta group but matches it, with only a
			/// parameterless constructor that passes true.
			/// </summary>
			public NewGameShopMetaScreen() : base( true ) {} 
		}
		public class KeepMultiplierShopScreen : MHScreen
		{
			/// <summary>
			/// KeepMultiplierShopScreen declares only the ScreenType constructor, so it has no
			/// parameterless constructor and cannot be created without a ScreenType or used where a
			/// new() constraint applies.
			/// </summary>
			public KeepMultiplierShopScreen( ScreenType _screenType ) : base( false, _screenType ) {}
		}
		public class TowerTransitionRoundEndScreen : MHScreen 
		{ 
			/// <summary>
			/// For the Tower transition screens, the flag depends on the constructor used: new
			/// TowerTransitionRoundEndScreen() passes true, while new
			/// TowerTransitionRoundEndScreen(typeValue) passes false and sets args to null.
			/// </summary>
			public TowerTransitionRoundEndScreen() : base( true ) {} 
			public TowerTransitionRoundEndScreen( ScreenType _screenType, object args = null ) : base( false, _screenType )
			{
				this.args = args;
			}
		}
		public class TowerTransitionRoundStartScreen : MHScreen 
		{ 
			/// <summary>
			/// Mirrors TowerTransitionRoundEndScreen: the parameterless constructor gives true, and
			/// the ScreenType overload gives false and stores args, defaulting to null.
			/// </summary>
			public TowerTransitionRoundStartScreen() : base( true ) {} 
			public TowerTransitionRoundStartScreen( ScreenType _screenType, object args = null ) : base( false, _screenType )
			{
				this.args = args;
			}
		}
	}
}
