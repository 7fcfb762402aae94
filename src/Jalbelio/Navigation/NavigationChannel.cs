using Jalbelio.Events;

namespace Jalbelio.Navigation
{
    /// <summary>
    /// Requests to the navigation Manager (Open, Close, Continue, ResetStack) and its reports
    /// (AutoOpen after a node attached, AutoClose after a node was detached).
    /// </summary>
    public class NavigationChannel : GameEvent
    {
        /// <summary>
        /// Opens a screen or expands a meta screen into its flow. The callback runs inside
        /// Publish, so the caller can read the result on the next line.
        /// </summary>
        public class Open : NavigationChannel
        {
            public delegate void OpenNodeCallback(bool opened);

            public MHScreen screen;
            public object args;
            public OpenNodeCallback callback;

            public Open(MHScreen screen, object args = null, OpenNodeCallback callback = null)
            {
                this.screen = screen;
                this.args = args;
                this.callback = callback;
            }
        }

        /// <summary>
        /// Published by the Manager after the node of screen attached.
        /// </summary>
        public class AutoOpen : Open
        {
            public AutoOpen(MHScreen screen, object args = null) : base(screen, args)
            {
            }
        }

        public class Close : NavigationChannel
        {
            public MHScreen screen;

            public Close(MHScreen screen)
            {
                this.screen = screen;
            }
        }

        /// <summary>
        /// Published by the Manager after the node of sender was detached.
        /// </summary>
        public class AutoClose : NavigationChannel
        {
            public MHScreen sender;
            public object args;

            public AutoClose(MHScreen sender, object args = null)
            {
                this.sender = sender;
                this.args = args;
            }
        }

        /// <summary>
        /// Queues screen to come next in the current flow.
        /// </summary>
        public class Continue : NavigationChannel
        {
            public MHScreen screen;

            public Continue(MHScreen screen)
            {
                this.screen = screen;
            }
        }

        /// <summary>
        /// Closes everything above the root, then resumes the root with args.
        /// </summary>
        public class ResetStack : NavigationChannel
        {
            public object args;

            public ResetStack(object args = null)
            {
                this.args = args;
            }
        }

        public class CloseTransitionsAndResetStack : NavigationChannel
        {
            public object args;

            public CloseTransitionsAndResetStack(object args = null)
            {
                this.args = args;
            }
        }

        public class DebugFullNavStack : NavigationChannel
        {
            public string fullNavStackAsString;

            public DebugFullNavStack(string fullNavStackAsString)
            {
                this.fullNavStackAsString = fullNavStackAsString;
            }
        }
    }
}
