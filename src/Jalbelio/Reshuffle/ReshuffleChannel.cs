/*
 * Event types for the reshuffle flow, nested as subclasses of ReshuffleChannel, which itself
 * derives from GameEvent. Most carry no data. The modal events carry two flags, and the animation
 * event carries a target container.
 */
using Jalbelio.Events;
using UnityEngine;

namespace Jalbelio.Reshuffle
{
    public class ReshuffleChannel : GameEvent
    {
        public class ComingSoonButtonPressed : ReshuffleChannel
        {
        }

        public class StartReshuffle : ReshuffleChannel
        {
        }

        public class ReshuffleModalOpened : ReshuffleChannel
        {
            public bool isSecondModal;
            public bool isBasementSecondModal;

            public ReshuffleModalOpened(bool isSecondModal, bool isBasementSecondModal)
            {
                this.isSecondModal = isSecondModal;
                this.isBasementSecondModal = isBasementSecondModal;
            }
        }
        
        /// <summary>
        /// Inherits from ReshuffleModalOpened only to reuse its two flags and constructor; it adds
        /// no fields.
        /// </summary>
        public class ReshuffleModalClosed : ReshuffleModalOpened
        {
            public ReshuffleModalClosed(bool isSecondModal, bool isBasementSecondModal) : base(isSecondModal, isBasementSecondModal)
            {
            }
        }

        public class ReshuffleButtonPressed : ReshuffleChannel
        {
        }

        public class StartReshuffleAnimation : ReshuffleChannel
        {
            /// <summary>
            /// The object in which the reshuffle animation is to play, as passed by the publisher.
            /// </summary>
            public GameObject animationContainer;

            public StartReshuffleAnimation(GameObject animationContainer)
            {
                this.animationContainer = animationContainer;
            }
        }
    }
}
