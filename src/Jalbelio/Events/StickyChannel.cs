/*
 * Declares the sticky channel's events. The base class adds a virtual GetStickyBufferLength that
 * returns 50, and subclasses may override it. ProviderRequestAsync<T> overrides it to return 1 and
 * wraps a T given at construction. RegisterNode pairs a screen name with a navigation node, and
 * the two splash events carry an object name.
 */
using Jalbelio.TelvoZo;

namespace Jalbelio.Events
{
    public class StickyChannel : GameEvent
    {
        public string channelName = "StickyChannel";

        public class ExampleSticky : StickyChannel
        {

        }

        public class NotifyEditorUIOfCompletedTask : StickyChannel
        {
            #region Constructors 
            public NotifyEditorUIOfCompletedTask()
            {
            }
            #endregion
        }

        public class ProviderRequestAsync<T> : StickyChannel
        {
            public T instance { get; private set; }

            public ProviderRequestAsync(T instance)
            {
                this.instance = instance;
            }

            /// <summary>
            /// Each closed generic type of this request reports a buffer length of one.
            /// </summary>
            public override sbyte GetStickyBufferLength()
            {
                return 1;
            }
        }

        public class RegisterNode : StickyChannel
        {
            public string screenName;
            public Navigation.Node node;

            public RegisterNode(string _screenName, Navigation.Node _node)
            {
                this.screenName = _screenName;
                this.node = _node;
            }
        }

        /// <summary>
        /// Nested classes and TrackingChannel get 50 unless they override it.
        /// </summary>
        public virtual sbyte GetStickyBufferLength()
        {
            return 50;
        }

        public class SplashWaitForLoad: StickyChannel
        {
            public string objectName;

            public SplashWaitForLoad(string objectName) : base()
            {
                this.objectName = objectName;
            }
        }

        public class SplashFinishedLoading : StickyChannel
        {
            public string objectName;
            
            public SplashFinishedLoading(string objectName) : base()
            {
                this.objectName = objectName;
            }
        }
    }
}
