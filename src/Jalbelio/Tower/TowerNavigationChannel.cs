/*
 * Groups the tower screen types as nested classes of a GameEvent, so they are named as
 * TowerNavigationChannel.X or brought in with a static using. Each screen adds no members of its
 * own and serves as a distinct type, since navigation code keys flows and node registrations by
 * the class Name. Every screen passes false to its base constructor except TowerGameMetaScreen,
 * which passes true. Every screen except the root and that meta screen also has a constructor
 * taking a Manager.ScreenType.
 */
using Jalbelio.Events;
using Jalbelio.Navigation;
using UnityEngine;

namespace Jalbelio.Tower {
    public class TowerNavigationChannel : GameEvent {
        
        public TowerNavigationChannel() { }

        /// <summary>
        /// Root screen opened by both starters through NavigationChannel.Open; it derives from
        /// RootScreen rather than MHScreen.
        /// </summary>
        public class ApplicationRootScreen : RootScreen {
            public ApplicationRootScreen() : base(false) { }
        }

        public class GameScreen : MHScreen {
            public GameScreen() : base(false) { }
            /// <summary>
            /// Lets a flow choose the screen type, as the detective magic flow does with
            /// Manager.ScreenType.Screen.
            /// </summary>
            public GameScreen(Manager.ScreenType _screenType) : base(false, _screenType) { }
        }

        public class ProfileMenuScreen : MHScreen {
            public ProfileMenuScreen() : base(false) { }
            public ProfileMenuScreen(Manager.ScreenType _screenType) : base(false, _screenType) { }
        }

        public class DetectiveMagicScreen : MHScreen {
            public DetectiveMagicScreen() : base(false) { }
            public DetectiveMagicScreen(Manager.ScreenType _screenType) : base(false, _screenType) { }
        }

        public class DetectiveMagicFTUEScreen : MHScreen {
            public DetectiveMagicFTUEScreen() : base(false) { }
            public DetectiveMagicFTUEScreen(Manager.ScreenType _screenType) : base(false, _screenType) { }
        }

        public class TowerLeaderboardScreen : MHScreen {
            public TowerLeaderboardScreen() : base(false) { }
            public TowerLeaderboardScreen(Manager.ScreenType _screenType) : base(false, _screenType) { }
        }

        /// <summary>
        /// Used as a flow key and registered with a null node; it is the only screen built with
        /// true.
        /// </summary>
        public class TowerGameMetaScreen : MHScreen {
            public TowerGameMetaScreen() : base(true) { }
        }

        public class TowerScreen : MHScreen {
            public TowerScreen() : base(false) { }
            public TowerScreen(Manager.ScreenType _screenType) : base(false, _screenType) { }
        }

        public class ExtendedMenuScreen : MHScreen {
            public ExtendedMenuScreen() : base(false) { }
            public ExtendedMenuScreen(Manager.ScreenType _screenType) : base(false, _screenType) { }
        }

        public class WelcomePackageScreen : MHScreen {
            public WelcomePackageScreen() : base(false) { }
            public WelcomePackageScreen(Manager.ScreenType _screenType) : base(false, _screenType) { }
        }

        public class ExtendedSettingsScreen : MHScreen {
            public ExtendedSettingsScreen() : base(false) { }
            public ExtendedSettingsScreen(Manager.ScreenType _screenType) : base(false, _screenType) { }
        }

        public class FacebookSessionExpiredScreen : MHScreen {
            public FacebookSessionExpiredScreen() : base(false) { }
            public FacebookSessionExpiredScreen(Manager.ScreenType _screenType) : base(false, _screenType) { }
        }
    }
}
