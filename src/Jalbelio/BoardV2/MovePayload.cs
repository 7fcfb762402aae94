/*
 * Describes a single board action: which cards move from which pile to which, why, and at which
 * indexes. Instances come from a per-type pool through the static factories, pass through
 * validation, animation and processing, with observers hooked onto the callbacks, and go back to
 * the pool through Release or FinishedProcessing. Only the type, source, piles and cards survive
 * Unity serialization, packed into serializable forms before saving and rebuilt after loading.
 * Reverse builds the opposite action from an existing one.
 */
using System;

using System.Collections.Generic;

using UnityEngine;

namespace Jalbelio.BoardV2 {
    [Serializable]
    public class MovePayload : ISerializationCallbackReceiver {

        /// <summary>
        /// Taken from the static counter in the constructor. Pool prefill also draws numbers, so
        /// ids are unique per instance but not per use.
        /// </summary>
        [NonSerialized] public int instanceId;

        public delegate void Callback (MovePayload movePayload);

        /// <summary>
        /// Reset to 0 on release.
        /// </summary>
        [NonSerialized] public float animationStartDelay;

        /// <summary>
        /// Public, so Unity serializes it along with moveCardSource. The [NonSerialized] fields
        /// below are lost on save.
        /// </summary>
        public Type moveCardType;
        public Source moveCardSource;

        [NonSerialized] public Pile source;
        [NonSerialized] public Pile destination;

        [NonSerialized] public List<Card> cards;

        [NonSerialized] public BoardState boardStateBefore;
        [NonSerialized] public BoardState boardStateAfter;

        /// <summary>
        /// Unassigned until the pool hands the object out, then InUse, then Free once recycled.
        /// Objects built with new and never pooled stay Unassigned.
        /// </summary>
        [NonSerialized] public Status status = Status.Unassigned;

        [NonSerialized] public bool isValid = true;
        [NonSerialized] public string rejectedBy = string.Empty;

        /// <summary>
        /// -1 means no index was set; CardDeal, LightCardDeal and Reverse fill it in.
        /// </summary>
        [NonSerialized] public int sourceCardIndex = -1;
        [NonSerialized] public int destinationCardIndex = -1;

        /// <summary>
        /// When true, FinishedProcessing returns the object to the pool at once instead of waiting
        /// for Release.
        /// </summary>
        [NonSerialized] public bool releaseAfterProcessing = false;

        /// <summary>
        /// Serializable mirrors of source, destination and cards, filled in OnBeforeSerialize and
        /// read back in OnAfterDeserialize.
        /// </summary>
        [SerializeField] Pile.SerializedPile _source;
        [SerializeField] Pile.SerializedPile _destination;

        [SerializeField] List<Card.SerializedCard> _cards;

        /// <summary>
        /// Static and shared by every subclass, so pooled MovePayload, UndoMovePayload and Hint
        /// objects all count up from one sequence.
        /// </summary>
        public static int currentInstanceId = 0;

        public MovePayload () {
            instanceId = currentInstanceId;
            currentInstanceId++;
        }

        public event Callback validCallback;
        /// <summary>
        /// The Trigger methods fire each event with this payload. They do nothing when no listener
        /// is attached.
        /// </summary>
        public void TriggerValidCallback () {
            if (validCallback != null) {
                validCallback (this);
            }
        }

        public event Callback invalidCallback;
        public void TriggerInvalidCallback () {
            if (invalidCallback != null) {
                invalidCallback (this);
            }
        }

        public event Callback afterCardFaceChangeCallback;
        public void TriggerAfterCardFaceChangeCallback () {
            if (afterCardFaceChangeCallback != null) {
                afterCardFaceChangeCallback (this);
            }
        }

        public event Callback animationFinished;
        public void TriggerAnimationFinishedCallback () {
            if (animationFinished != null) {
                animationFinished (this);
            }
        }

        public event Callback processingFinished;
        public void TriggerProcessFinishedCallback () {
            if (processingFinished != null) {
                processingFinished (this);
            }
        }

        public bool IsCardFaceChange () {
            return moveCardType == Type.FaceUp || moveCardType == Type.FaceDown;
        }

        /// <summary>
        /// PileToPile and LightCardGrow count as card moves. Face flips, drag start, draw-deck
        /// reset and battery refill do not.
        /// </summary>
        public bool IsCardMove () {
            return moveCardType == Type.CardTap ||
                moveCardType == Type.DragEnd ||
                moveCardType == Type.Magic ||
                moveCardType == Type.FreeMagic ||
                moveCardType == Type.PileToPile ||
                moveCardType == Type.LightCardGrow;
        }

        public bool IsMagicMove () {
            return moveCardType == Type.Magic || moveCardType == Type.FreeMagic;
        }

        /// <summary>
        /// Copies the move description and the piles into a new, unpooled object. The card list is
        /// copied, so a later release, which clears this.cards, leaves the copy's list intact.
        /// Listeners, board states and validity are not carried over.
        /// </summary>
        public MovePayload GetCopyForMoveHistory () {
            var copy = new MovePayload ();
            copy.moveCardType = this.moveCardType;
            copy.moveCardSource = this.moveCardSource;
            copy.source = this.source;
            copy.destination = this.destination;
            copy.destinationCardIndex = destinationCardIndex;
            copy.sourceCardIndex = sourceCardIndex;

            if (this.cards != null) {
                copy.cards = new List<Card> (cards);
            }

            return copy;
        }

        /// <summary>
        /// Drops every subscriber so a recycled object does not call into observers from its
        /// previous use.
        /// </summary>
        void ClearListeners () {
            validCallback = null;
            invalidCallback = null;
            animationFinished = null;
            processingFinished = null;
            afterCardFaceChangeCallback = null;
        }

        /// <summary>
        /// Defers the reset by one frame through the animation queue, so code still running this
        /// frame can read the payload first.
        /// </summary>
        public void Release () {
            AnimationQueueManager.Instance.WaitOneFrame (_Release);
        }

        public void FinishedProcessing () {
            if (releaseAfterProcessing) {
                _Release ();
            }
        }

        /// <summary>
        /// Resets only objects that came from the pool and are still InUse. An unpooled object, or
        /// one already Free, just loses its releaseAfterProcessing flag, so a second release does
        /// not put it in the pool twice.
        /// </summary>
        void _Release () {
            if (status == Status.InUse) {
                ClearListeners ();

                destinationCardIndex = -1;
                sourceCardIndex = -1;

                source = null;
                destination = null;

                if (cards != null) {
                    cards.Clear ();
                    cards = null;
                }

                isValid = true;

                if (boardStateBefore != null) {
                    boardStateBefore.Clear ();
                    boardStateBefore = null;
                }
                if (boardStateAfter != null) {
                    boardStateAfter.Clear ();
                    boardStateAfter = null;
                }
                rejectedBy = string.Empty;
                animationStartDelay = 0;
                releaseAfterProcessing = false;
                // Recycle sets the status to Free, which turns any later release call into a
                // no-op.
                ObjectPool.Recycle (this);
            } else {
                releaseAfterProcessing = false;
            }
        }

        public override string ToString () {
            // Gives a one-line summary such as the type, the source, the first card and both
            // piles. rejectedBy is added only when the move is invalid.
            var ret = GetType ().Name + " " + moveCardType.ToString () + " " + moveCardSource.ToString () + " ";

            if (cards != null && cards.Count > 0) {
                ret += "FirstCard:" + cards[0].ToString () + " ";
            }
            ret += "Source:" + (source != null ? source.ToString () : "null") + " Destination:" + (destination != null ? destination.ToString () : "null") + " ";
            return ret + "isValid:" + (isValid.ToString ()) + (isValid ? "" : " rejectedBy: " + (rejectedBy));
        }

        /// <summary>
        /// Called by Unity before it writes the object. It wraps both piles and copies each card
        /// into _cards, and reuses the old list when there is one.
        /// </summary>
        public void OnBeforeSerialize () {
            _source = new Pile.SerializedPile (source);
            _destination = new Pile.SerializedPile (destination);

            if (_cards != null) {
                _cards.Clear ();
            } else {
                _cards = new List<Card.SerializedCard> ();
            }

            if (cards != null && cards.Count > 0) {
                foreach (var card in cards) {
                    _cards.Add (new Card.SerializedCard (card));
                }
            }
        }

        /// <summary>
        /// Rebuilds the live piles and cards from the mirrors and then drops _cards. If _cards was
        /// null, the current cards list is left as it is.
        /// </summary>
        public void OnAfterDeserialize () {
            source = _source.DecodeAfterSerialization ();
            destination = _destination.DecodeAfterSerialization ();

            if (_cards != null) {
                var list = new List<Card> ();
                foreach (var card in _cards) {
                    list.Add (card.DecodeAfterSerialization ());
                }
                _cards.Clear ();
                _cards = null;
                cards = list;
            }
        }

        /// <summary>
        /// cards must hold at least one card. The source index is where cards[0] sits in fromPile,
        /// and the destination index is toPile's current count. For example, if toPile holds 5
        /// cards, the dealt cards start at index 5.
        /// </summary>
        public static MovePayload CardDeal (List<Card> cards, Pile fromPile, Pile toPile) {
            var movePayload = ObjectPool.Get<MovePayload> ();

            movePayload.cards = cards;
            movePayload.source = fromPile;
            movePayload.destination = toPile;
            movePayload.sourceCardIndex = fromPile.GetCardIndex (cards[0]);
            movePayload.destinationCardIndex = toPile.cards.Count;
            movePayload.moveCardSource = Source.Dealer;
            movePayload.moveCardType = Type.PileToPile;

            return movePayload;
        }

        /// <summary>
        /// Unlike CardDeal, the caller supplies both indexes instead of having them read from the
        /// piles.
        /// </summary>
        public static MovePayload LightCardDeal (Card card, int sourceIndex, int destinationIndex, Pile fromPile, Pile toPile) {
            var movePayload = ObjectPool.Get<MovePayload> ();

            movePayload.cards = new List<Card> { card };
            movePayload.source = fromPile;
            movePayload.destination = toPile;
            movePayload.sourceCardIndex = sourceIndex;
            movePayload.destinationCardIndex = destinationIndex;
            movePayload.moveCardSource = Source.Dealer;
            movePayload.moveCardType = Type.PileToPile;

            return movePayload;
        }

        /// <summary>
        /// Leaves both indexes at -1.
        /// </summary>
        public static MovePayload LightCardGrowUpAndMove (Card card, Pile fromPile, Pile toPile) {
            var movePayload = ObjectPool.Get<MovePayload> ();

            movePayload.cards = new List<Card> { card };
            movePayload.source = fromPile;
            movePayload.destination = toPile;
            movePayload.moveCardSource = Source.PlayerInput;
            movePayload.moveCardType = Type.LightCardGrow;

            return movePayload;
        }

        /// <summary>
        /// Holds only the tapped card. Piles and indexes are left unset for later steps to fill in.
        /// </summary>
        public static MovePayload CardTap (Card card) {
            var movePayload = ObjectPool.Get<MovePayload> ();

            movePayload.cards = new List<Card> { card };
            movePayload.moveCardSource = Source.PlayerInput;
            movePayload.moveCardType = Type.CardTap;
            return movePayload;
        }

        /// <summary>
        /// Same shape as CardTap but tagged Source.Magnet, so listeners can tell it apart from a
        /// player tap.
        /// </summary>
        public static MovePayload Magnet (Card card) {
            var movePayload = ObjectPool.Get<MovePayload> ();

            movePayload.cards = new List<Card> { card };
            movePayload.moveCardSource = Source.Magnet;
            movePayload.moveCardType = Type.CardTap;
            return movePayload;
        }

        /// <summary>
        /// Source and destination are the same pile, since a face flip does not move the card.
        /// </summary>
        public static MovePayload TurnFaceUp (Card card, Pile fromPile) {
            var movePayload = ObjectPool.Get<MovePayload> ();

            movePayload.cards = new List<Card> { card };
            movePayload.source = movePayload.destination = fromPile;
            movePayload.moveCardSource = Source.Controller;
            movePayload.moveCardType = Type.FaceUp;

            return movePayload;
        }

        public static MovePayload TurnFaceDown (Card card, Pile fromPile) {
            var movePayload = ObjectPool.Get<MovePayload> ();

            movePayload.cards = new List<Card> { card };
            movePayload.source = movePayload.destination = fromPile;
            movePayload.moveCardSource = Source.Controller;
            movePayload.moveCardType = Type.FaceDown;

            return movePayload;
        }

        /// <summary>
        /// Carries no cards or piles when created.
        /// </summary>
        public static MovePayload ResetDrawDeck () {
            var movePayload = ObjectPool.Get<MovePayload> ();

            movePayload.moveCardSource = Source.Controller;
            movePayload.moveCardType = Type.DrawDeckReset;

            return movePayload;
        }

        public static MovePayload BeginDrag (Card card) {
            var movePayload = ObjectPool.Get<MovePayload> ();

            movePayload.cards = new List<Card> { card };
            movePayload.moveCardSource = Source.PlayerInput;
            movePayload.moveCardType = Type.DragStart;
            return movePayload;
        }

        public static MovePayload EndDrag (Card card) {
            var movePayload = ObjectPool.Get<MovePayload> ();

            movePayload.cards = new List<Card> { card };
            movePayload.moveCardSource = Source.PlayerInput;
            movePayload.moveCardType = Type.DragEnd;
            return movePayload;
        }

        // Magic is a bit special as it doesn't have a pile to describe so it needs a bit more initialization when used.
        public static MovePayload Magic () {
            // Built with new instead of the pool, so its status stays Unassigned and Release never
            // recycles it.
            return new MovePayload {
                moveCardSource = Source.PlayerInput,
                moveCardType = Type.Magic
            };
        }

        // Magic is a bit special as it doesn't have a pile to describe so it needs a bit more initialization when used.
        public static MovePayload FreeMagic () {
            return new MovePayload {
                moveCardSource = Source.PlayerInput,
                moveCardType = Type.FreeMagic
            };
        }

        /// <summary>
        /// Also built with new and never pooled, like Magic.
        /// </summary>
        public static MovePayload BatteryRefill () {
            return new MovePayload {
                moveCardSource = Source.PlayerInput,
                moveCardType = Type.BatteryRefill
            };
        }

        /// <summary>
        /// Swaps source with destination and the two indexes. For example, a move from index 3 to
        /// index 7 reverses into one from 7 to 3. Only a draw-deck reset gets its own reversed copy
        /// of the card list; every other type shares the original's list object, which is cleared
        /// when either payload is released.
        /// </summary>
        public static MovePayload Reverse (MovePayload original) {
            var movePayload = ObjectPool.Get<MovePayload> ();

            if (original.moveCardType == Type.DrawDeckReset) {
                movePayload.cards = new List<Card> (original.cards);
                movePayload.cards.Reverse ();
            } else {
                movePayload.cards = original.cards;
            }

            movePayload.source = original.destination;
            movePayload.destination = original.source;
            movePayload.moveCardSource = original.moveCardSource;

            movePayload.destinationCardIndex = original.sourceCardIndex;
            movePayload.sourceCardIndex = original.destinationCardIndex;

            // Face flips invert, a drag end replays as a tap, and both magic types replay as a
            // plain pile-to-pile move. Every other type keeps its type.
            switch (original.moveCardType) {
                case Type.FaceDown:
                    movePayload.moveCardType = Type.FaceUp;
                    break;

                case Type.FaceUp:
                    movePayload.moveCardType = Type.FaceDown;
                    break;

                case Type.DragEnd:
                    movePayload.moveCardType = Type.CardTap;
                    break;

                case Type.Magic:
                case Type.FreeMagic:
                    movePayload.moveCardType = Type.PileToPile;
                    break;

                default:
                    movePayload.moveCardType = original.moveCardType;
                    break;
            }

            return movePayload;
        }

        /// <summary>
        /// Keeps one free list and one in-use list per concrete payload type. Each pool is created
        /// lazily on the first Get for that type.
        /// </summary>
        public class ObjectPool {

            static Dictionary<System.Type, List<MovePayload>> objectPool;
            static Dictionary<System.Type, List<MovePayload>> activeObjects;
            /// <summary>
            /// Starting sizes per type. Get for a type missing here throws from the dictionary
            /// lookup in GetPoolSize.
            /// </summary>
            public static Dictionary<System.Type, int> poolSizes = new Dictionary<System.Type, int> {
                { typeof (MovePayload), 100 },
                { typeof(UndoMovePayload), 30 },
                { typeof(Jalbelio.BoardV2.Hint.Hint), 40 },
            };

            static int GetPoolSize<T> () {
                return poolSizes[typeof (T)];
            }

            /// <summary>
            /// Prefills the pool with the configured number of instances, each of which advances
            /// currentInstanceId. Calling it twice for the same type would throw from
            /// Dictionary.Add, so Get calls it only when the type is missing.
            /// </summary>
            static void InitPool<T> () where T : MovePayload, new () {
                var type = typeof (T);

                var list = new List<MovePayload> ();
                for (var i = 0; i < GetPoolSize<T> (); ++i) {
                    list.Add (new T ());
                }

                if (objectPool == null) {
                    objectPool = new Dictionary<System.Type, List<MovePayload>> ();
                }

                objectPool.Add (type, list);

                if (activeObjects == null) {
                    activeObjects = new Dictionary<System.Type, List<MovePayload>> ();
                }
                activeObjects.Add (type, new List<MovePayload> ());
            }

            public static T Get<T> () where T : MovePayload, new () {
                var type = typeof (T);

                if (objectPool == null || !objectPool.ContainsKey (typeof (T))) {
                    InitPool<T> ();
                }

                // When the pool is exhausted, a new unpooled instance is returned. Its status
                // stays Unassigned, so releasing it never adds it to the pool.
                if (objectPool[type].Count == 0) {
                    Logger.Error ("MovePayload(" + type.Name + ") pool is empty. Increase pool size!");
                    return new T ();
                }

                // Takes from the front while Recycle appends at the back, so free objects are
                // reused in turn.
                var result = (T) objectPool[type][0];
                objectPool[type].RemoveAt (0);
                activeObjects[type].Add (result);

                result.status = Status.InUse;

                return result;
            }

            /// <summary>
            /// Looks up the lists by runtime type, so a subclass goes back to its own pool. The
            /// type must have been set up by an earlier Get.
            /// </summary>
            public static void Recycle (MovePayload movePayload) {
                var type = movePayload.GetType ();

                activeObjects[type].Remove (movePayload);
                objectPool[type].Add (movePayload);

                movePayload.status = Status.Free;
            }
        }

        public enum Type {
            PileToPile,
            Undo,
            Magic,
            FreeMagic,
            FaceUp,
            FaceDown,
            DrawDeckReset,
            WrongMove,
            Hint,
            DragStart,
            DragEnd,
            CardTap,
            LightCardGrow,
            BatteryRefill,
        }

        public enum Source {
            Dealer,
            PlayerInput,
            Undo,
            Hint,
            AutoEnd,
            Magnet,
            Controller,
            PlayerHelper,
            MoveHistoryDealer,
            // Sources that no move of this game carries; the listeners that test them let such
            // moves through.
            None,
            Initialize,
            NetworkPlayer,
            PlayerInitiated,
        }

        public enum Status {
            Unassigned,
            Free,
            InUse,
        }
    }
}
