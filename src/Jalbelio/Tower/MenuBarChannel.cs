/*
 * Menu bar messages for the event bus: opening or closing the new-game context menu, and enabling
 * or disabling the menu bar buttons. Each message sets its values once in its constructor, and all
 * of them inherit channelName.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Currencies.Currency;

namespace Jalbelio.Tower
{
    public class MenuBarChannel : GameEvent
    {
        public string channelName = "GameChannel";

		public class OpenNewGameContextMenu : MenuBarChannel
		{
            public bool checkGameResult { get; private set; }

			/// <summary>
			/// checkGameResult defaults to true when the caller omits it.
			/// </summary>
			public OpenNewGameContextMenu(bool checkGameResult = true)
			{
                this.checkGameResult = checkGameResult;
			}
		}

        public class CloseNewGameContextMenu : MenuBarChannel
        {
            public CloseNewGameContextMenu()
            {
            }
        }

        public class SetButtonsEnabled : MenuBarChannel
        {
            public bool disabled { get; private set; }
            public string sender { get; private set; }
            public bool afterMagicUsage { get; private set; } // for shop.

            /// <summary>
            /// The flag is named disabled, so passing true turns the buttons off; afterMagicUsage
            /// defaults to false.
            /// </summary>
            public SetButtonsEnabled(bool disabled, string sender, bool afterMagicUsage = false)
            {
                this.disabled = disabled;
                this.sender = sender;
                this.afterMagicUsage = afterMagicUsage;
            }
        }
    }
}
