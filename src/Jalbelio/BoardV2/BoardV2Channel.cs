/*
 * Defines board events as classes nested under BoardV2Channel, a GameEvent. Each class carries a
 * payload set by its constructor, and several also carry a callback through which the handler
 * answers whoever published it.
 */
using Jalbelio.Events;
using UnityEngine;

namespace Jalbelio.BoardV2
{
    //<summary>
    //Events concerned with the board as a physical field of cards and gameObjects.
    //<para/>Gets events from the Input channel, but it's still responsible for its own visuals and drags.
    //</summary>
    public class BoardV2Channel : GameEvent
    {
        /// <summary>
        /// Lets a handler report back whether the requested action succeeded.
        /// </summary>
        public delegate void AtFinish(bool success);

        public class BoardReadyAfterInitPlayer : BoardV2Channel
        {
            public SolitaireBoardModel boardModel;

            public BoardReadyAfterInitPlayer(SolitaireBoardModel boardModel)
            {
                this.boardModel = boardModel;
            }
        }

        /// <summary>
        /// The four constructors differ only in whether they take drawTwoCards and a finish
        /// callback. Without them, drawTwoCards is false and callback is null, doNotConsumeMagic
        /// defaults to false and the style defaults to FromMagicButton.
        /// </summary>
        public class MagicActionEvent : BoardV2Channel
        {
            public AtFinish callback { get; private set; }

            public bool drawTwoCards { get; private set; }

            public bool doNotConsumeMagic { get; private set; }
            
            public enum MagicAnimationStyle
            {
                Direct,
                FromMagicButton
            }

            /// <summary>
            /// A public field, unlike the read-only properties beside it, so it stays writable
            /// after construction.
            /// </summary>
            public MagicAnimationStyle magicAnimationStyle;
            public MagicActionEvent(bool doNotConsumeMagic = false, MagicAnimationStyle magicAnimationStyle = MagicAnimationStyle.FromMagicButton)
            {
                this.doNotConsumeMagic = doNotConsumeMagic;
                this.drawTwoCards = false;
                this.magicAnimationStyle = magicAnimationStyle;
            }

            public MagicActionEvent(bool drawTwoCards, bool doNotConsumeMagic = false, MagicAnimationStyle magicAnimationStyle = MagicAnimationStyle.FromMagicButton)
            {
                this.doNotConsumeMagic = doNotConsumeMagic;
                this.drawTwoCards = drawTwoCards;
                this.magicAnimationStyle = magicAnimationStyle;
            }

            public MagicActionEvent(AtFinish finishCallback, bool doNotConsumeMagic = false, MagicAnimationStyle magicAnimationStyle = MagicAnimationStyle.FromMagicButton)
            {
                this.doNotConsumeMagic = doNotConsumeMagic;
                this.drawTwoCards = false;
                this.callback = finishCallback;
                this.magicAnimationStyle = magicAnimationStyle;
            }

            public MagicActionEvent(bool drawTwoCards, AtFinish finishCallback, bool doNotConsumeMagic = false, MagicAnimationStyle magicAnimationStyle = MagicAnimationStyle.FromMagicButton)
            {
                this.doNotConsumeMagic = doNotConsumeMagic;
                this.drawTwoCards = drawTwoCards;
                this.callback = finishCallback;
                this.magicAnimationStyle = magicAnimationStyle;
            }
        }

        public class StartMagicButtonUseMagicAnimation : BoardV2Channel
        {
            public System.Action callback { get; private set; }

            public Vector3 toPosition { get; private set; }

            /// <summary>
            /// callback defaults to null when the publisher passes none.
            /// </summary>
            public StartMagicButtonUseMagicAnimation(Vector3 toPosition, System.Action callback = null)
            {
                this.toPosition = toPosition;
                this.callback = callback;
            }
        }

        /// <summary>
        /// Carries a float callback through which a handler can hand the animation duration back to
        /// the publisher.
        /// </summary>
        public class GetMagicButtonUseAnimationDuration: BoardV2Channel
        {
            public System.Action<float> callback;

            public GetMagicButtonUseAnimationDuration(System.Action<float> callback)
            {
                this.callback = callback;
            }
        }
        
        public class ScoreUpdateEvent : BoardV2Channel
        {
            public long oldScore { get; private set; }

            public long score { get; private set; }

            public AlraVex.Player player { get; private set; }

            public MovePayload movePayload { get; private set; }

            public bool isBonus { get; private set; }

            /// <summary>
            /// The new score comes first and the old score second, the reverse of the order of the
            /// properties.
            /// </summary>
            public ScoreUpdateEvent(long newScore, long oldScore, AlraVex.Player user, MovePayload movePayload = null, bool isBonus = false)
            {
                score = newScore;
                this.oldScore = oldScore;
                player = user;
                this.movePayload = movePayload;
                this.isBonus = isBonus;
            }

            /// <summary>
            /// The test is strict: an unchanged score, such as 120 to 120, is not positive, and
            /// neither is a drop.
            /// </summary>
            public bool isPositive()
            {
                return score > oldScore;
            }
        }

        public class MagicUsedWhileCurrentHintIsMagic : BoardV2Channel
        {
            public MagicUsedWhileCurrentHintIsMagic()
            {

            }
        }

        public class AnimateMagicButtonHint : BoardV2Channel
        {
            public AnimateMagicButtonHint() { }
        }

        public class CancelMagicButtonHint : BoardV2Channel
        {
            public System.Action<bool> callback;

            /// <summary>
            /// The bool callback lets the handler report the cancellation outcome back to the
            /// publisher.
            /// </summary>
            public CancelMagicButtonHint(System.Action<bool> cancelledCallback)
            {
                this.callback = cancelledCallback;
            }
        }

        public class AnimateReshuffleButtonHint : BoardV2Channel
        {
            public AnimateReshuffleButtonHint() { }
        }

        public class CancelReshuffleButtonHint : BoardV2Channel
        {
            public System.Action<bool> callback;

            public CancelReshuffleButtonHint(System.Action<bool> cancelledCallback) { this.callback = cancelledCallback; }
        }

        public class FirstCardSentToFoundation : BoardV2Channel
        {
            public FirstCardSentToFoundation() { }
        }

        /// <summary>
        /// Though nested here, this event derives from BoardChannel rather than BoardV2Channel.
        /// </summary>
        public class AtCardSendFirst : BoardChannel
        {
            public Card card { get; private set; }

            public AtCardSendFirst(Card card)
            {
                this.card = card;
            }
        }
    }
}
