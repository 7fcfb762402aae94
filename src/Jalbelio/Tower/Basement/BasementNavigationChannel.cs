/*
 * Declares the basement screens as MHScreen subclasses nested in a GameEvent channel class, so
 * their type names can serve as navigation keys. Each screen passes false to the base constructor,
 * except PowerShopMetaScreen, which passes true and has only a parameterless constructor. Every
 * constructor that takes args stores it in the inherited args field after the base call.
 */
using Jalbelio.Events;
using Jalbelio.Navigation;
using static Jalbelio.Navigation.Manager;

namespace Jalbelio.Tower.Basement
{
    public class BasementNavigationChannel : GameEvent
    {

        public class InventoryScreen : MHScreen
        {

            public InventoryScreen() : base(false)
            {
            }

            public InventoryScreen(ScreenType _screenType) : base(false, _screenType)
            {
            }

        }

        public class InventoryPopupScreen : MHScreen
        {

            public InventoryPopupScreen() : base(false)
            {
            }

            public InventoryPopupScreen(ScreenType _screenType) : base(false, _screenType)
            {
            }

            /// <summary>
            /// args is assigned after the base constructor has run, so that constructor cannot see
            /// this value.
            /// </summary>
            public InventoryPopupScreen(ScreenType _screenType, object args) : base(false, _screenType)
            {
                this.args = args;
            }

        }

        public class ScrapsInfoPopupScreen : MHScreen
        {

            public ScrapsInfoPopupScreen() : base(false)
            {
            }

            public ScrapsInfoPopupScreen(ScreenType _screenType) : base(false, _screenType)
            {
            }

        }


        public class UpgradeScreen : MHScreen
        {

            public UpgradeScreen() : base(false)
            {
            }

            public UpgradeScreen(ScreenType _screenType) : base(false, _screenType)
            {
            }

        }

        public class TransitionPopup : MHScreen
        {

            public TransitionPopup() : base(false)
            {
            }

            public TransitionPopup(ScreenType _screenType) : base(false, _screenType)
            {
            }

        }

        public class RewardScreen : MHScreen
        {

            public RewardScreen() : base(false)
            {
            }

            /// <summary>
            /// RewardScreen has no constructor taking only a ScreenType, so a typed instance must
            /// always be given args, even if null.
            /// </summary>
            public RewardScreen(ScreenType _screenType, object args) : base(false, _screenType)
            {
                this.args = args;
            }

        }

        public class PowerShopScreen : MHScreen
        {

            public PowerShopScreen() : base(false)
            {
            }

            public PowerShopScreen(ScreenType _screenType) : base(false, _screenType)
            {
            }

        }

		public class TutorialPopup : MHScreen
		{

			public TutorialPopup() : base(false)
			{
			}

			/// <summary>
			/// Like RewardScreen, a typed TutorialPopup is built only together with its args.
			/// </summary>
			public TutorialPopup(ScreenType _screenType, object args) : base(false, _screenType)
			{
				this.args = args;
			}

		}

		/// <summary>
		/// The only screen here passing true to the base, and it can be built only with the
		/// parameterless constructor.
		/// </summary>
		public class PowerShopMetaScreen : MHScreen 
		{
			public PowerShopMetaScreen() : base (true)
			{
			}
		}

        public class SecondPowerShopScreen : MHScreen
        {

            public SecondPowerShopScreen() : base(false)
            {
            }

            /// <summary>
            /// Same constructor shape as PowerShopScreen, so the two differ only by type name.
            /// </summary>
            public SecondPowerShopScreen(ScreenType _screenType) : base(false, _screenType)
            {
            }

        }
    }
}
