/*
 * Declares SinglePlayerNavigationChannel, a GameEvent class whose nested MHScreen subclasses name
 * single-player screens. Each passes false to the base constructor and offers a parameterless and
 * a ScreenType constructor. BistroScreenFlow.Setup registers nodes under four of these simple
 * names: AchievementScreen, MyAccountScreen, MyStatsScreen and SendUsFeedbackScreen.
 */
using Jalbelio.Events;
using Jalbelio.Navigation;
using static Jalbelio.Navigation.Manager;

namespace Jalbelio.Tower
{
    public class SinglePlayerNavigationChannel : GameEvent
    {

        public class SettingsScreen : MHScreen
        {

            public SettingsScreen() : base(false)
            {
            }

            public SettingsScreen(ScreenType _screenType) : base(false, _screenType)
            {
            }

        }

		public class AchievementScreen : MHScreen
		{

			public AchievementScreen() : base(false)
			{
			}

			public AchievementScreen(ScreenType _screenType) : base(false, _screenType)
			{
			}

		}

		public class MyAccountScreen : MHScreen
		{

			public MyAccountScreen() : base(false)
			{
			}

			public MyAccountScreen(ScreenType _screenType) : base(false, _screenType)
			{
			}
		}

		public class MyStatsScreen : MHScreen
		{

			public MyStatsScreen() : base(false)
			{
			}

			public MyStatsScreen(ScreenType _screenType) : base(false, _screenType)
			{
			}

		}


        public class SendUsFeedbackScreen : MHScreen
        {

            public SendUsFeedbackScreen() : base(false)
            {
            }

            public SendUsFeedbackScreen(ScreenType _screenType) : base(false, _screenType)
            {
            }
        }

    }
}
