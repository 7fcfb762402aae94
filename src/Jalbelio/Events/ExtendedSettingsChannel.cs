
/*
 * Declares the events for the extended settings modal: a request to show or hide its input
 * blocker, a notice that the blocker was clicked, and a request to close the modal.
 */
namespace Jalbelio.Events
{
    public class ExtendedSettingsChannel : GameEvent
    {
        public string channelName = "ExtendedSetingsChannel";
        public class SetSettingsInputBlocker : MenuChannel
        {
            public bool blockerEnabled;
            public bool withLoadingAnimation;
            public string senderName = string.Empty;

            /// <summary>
            /// withLodingAnimation selects which of the two blocker objects the view model toggles.
            /// </summary>
            public SetSettingsInputBlocker(bool blockerEnabled, bool withLodingAnimation, string senderName = "")
            {
                this.blockerEnabled = blockerEnabled;
                this.senderName = senderName;
                this.withLoadingAnimation = withLodingAnimation;
            }
        }

        public class SettingsInputBlockerClicked : MenuChannel { }

        public class CloseSettingsModal : MenuChannel { }
    }
}
