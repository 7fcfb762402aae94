/*
 * Declares menu channel events: an input-blocker setting and two payload-free events.
 */
namespace Jalbelio.Events{
	public class MenuChannel : GameEvent{
		public string channelName = "MenuChannel";

		public class SetMenuInputBlocker : MenuChannel {
			public bool blockerEnabled;
			public bool withLoadingAnimation;
			public string senderName = string.Empty;
			/// <summary>
			/// senderName defaults to "", matching the field initialiser. The last assignment needs
			/// no this. because the parameter name differs from the field.
			/// </summary>
			public SetMenuInputBlocker(bool blockerEnabled, bool withLodingAnimation, string senderName = "") {
				this.blockerEnabled = blockerEnabled;
				this.senderName = senderName;
				withLoadingAnimation = withLodingAnimation;
			}
		}
		public class MenuInputBlockerClicked : MenuChannel {
			
		}

		public class CloseMenuModal : MenuChannel {

		}
	}

}
