/*
 * Records hint state after each player move that isn't a hint. Once the move's cards have changed
 * face, it asks the strategy for the current hint, keeps that hint's type and locks or unlocks the
 * hint input. It then appends the type of the best non-magic hint, or null, to a buffer that
 * AreLastHintsOfType reads. The deck-reset conditions use that check. An undo removes the last
 * buffer entry, and a magic move clears the buffer.
 */
using System.Collections.Generic;
using UnityEngine;
using Jalbelio.Events;

namespace Jalbelio.BoardV2.Hint
{
    public class HintManager : SolitaireBoardComponent, IMoveCallbackListener
    {
        /// <summary>
        /// Passed as the size argument when the history buffer is built.
        /// </summary>
        private static int numberOfDeckMoves = 20;

        public HintStrategy strategy;
        public AutoHint autoHint;

        private IEventBus solitaireBoardBus;

        private BufferedList<HintPowerUp.HintType?> lastNonPowerUpHintTypes;
        /// <summary>
        /// Type of the hint currently available or being animated; null when the strategy found
        /// none.
        /// </summary>
        private HintPowerUp.HintType? lastHintType;

        public HintManager(SolitaireBoardModel boardModel) : base(boardModel)
        {
            lastNonPowerUpHintTypes = new BufferedList<HintPowerUp.HintType?>(numberOfDeckMoves);
            AttachGameListeners();
        }

        public void AttachGameListeners()
        {
            Events.EventBus.Instance.AddListener<GameChannel.StartGame>(this, ev =>
            {
                if (myBoard != null && myBoard.myBus != null)
                {
                    // Registered on StartGame, when the board bus is available, to track which
                    // hint type is being animated.
                    myBoard.myBus.AddListener<BoardChannel.HintAnimationStart>(this, AtHintAnimationStart);
                }
            });
        }

        // Interface

        public void AttachListeners(MovePayload movePayload)
        {
            if (!GameKlondikeBase.Instance.dealWasDone)
                return;

            // Hint is it's own move, ignore it
            if (movePayload.moveCardSource == MovePayload.Source.Hint)
                return;

            // Hooked after the face change, so the strategy sees the cards this move has already
            // turned over.
            movePayload.afterCardFaceChangeCallback += AtValidMove;
        }

        private void AtValidMove(MovePayload movePayload)
        {
            if (movePayload.IsCardMove())
            {
                if (movePayload.moveCardSource == MovePayload.Source.Undo)
                {
                    // An undo removes the entry that the undone move appended, and it returns
                    // below before appending a new one.
                    lastNonPowerUpHintTypes.RemoveLast();
                }
				else if (movePayload.moveCardType == MovePayload.Type.Magic)
				{
					// Using magic while the current hint is magic is reported before the history
					// is cleared.
					if (lastHintType != null && lastHintType.Value == HintPowerUp.HintType.Magic)
					{
                        Events.EventBus.Instance.Publish<BoardV2Channel.MagicUsedWhileCurrentHintIsMagic>(new BoardV2Channel.MagicUsedWhileCurrentHintIsMagic());
					}

					lastNonPowerUpHintTypes.Clear();
				}

                // Determines if there's a hint and releases it after processing
                Hint hint = strategy.GetAvailableHint();
                if (hint != null)
                {
                    lastHintType = hint.type;
                    // Only the type is kept, and the hint goes back to the pool. When a hint
                    // exists the hint input is unlocked; when none exists it is locked.
                    hint.releaseAfterProcessing = true;
                    hint.FinishedProcessing();
                    myBoard.managers.inputBlocker.UnlockItem(InputBlocker.BlockedComponent.Hint, this);
                }
                else
                {
                    lastHintType = null;
                    myBoard.managers.inputBlocker.LockItem(InputBlocker.BlockedComponent.Hint, this);
                }

                if (movePayload.moveCardSource == MovePayload.Source.Undo)
                    return;

                // The non-magic hint type, or null when there is none, is appended. Null entries
                // fail the one-argument AreLastHintsOfType but pass the counted one.
                Hint nonPowerUpHint = strategy.GetAvailableHintWihtoutMagic();
                if (nonPowerUpHint != null)
                {
                    lastNonPowerUpHintTypes.Add(nonPowerUpHint.type);
                    nonPowerUpHint.releaseAfterProcessing = true;
                    nonPowerUpHint.FinishedProcessing();
                }
                else
                {
                    lastNonPowerUpHintTypes.Add(null);
                }
            }
        }

        private void AtHintAnimationStart(BoardChannel.HintAnimationStart ev)
        {
            // Replaces the stored type with the type of the hint now being animated.
            lastHintType = ev.type;
        }

        protected override void CustomRelease()
        {
            lastNonPowerUpHintTypes.Clear();
            lastNonPowerUpHintTypes = null;
            strategy.Release();
            if (autoHint != null)
            {
                autoHint.Release();
            }
            EventBus.Instance.RemoveAllListeners(this);
            if (myBoard != null && myBoard.myBus != null)
            {
                myBoard.myBus.RemoveAllListeners(this);
            }
        }

        public HintPowerUp.HintType? GetLastHintType()
        {
            return lastHintType;
        }

        // Sequence of hint types must be present with the current one
        public bool AreLastHintsOfType(List<HintPowerUp.HintType> requiredTypes)
        {
            // Every recorded entry must be non-null and in requiredTypes, so an empty buffer
            // returns true.
            foreach (HintPowerUp.HintType? type in lastNonPowerUpHintTypes)
            {
                if (type == null || !requiredTypes.Contains(type.Value))
                {
                    return false;
                }
            }

            return true;
        }

        // Sequence of hint types must be present with the current one
        public bool AreLastHintsOfType(List<HintPowerUp.HintType> requiredTypes, int numberOfMoves)
        {
            if (numberOfMoves == 0)
            {
                throw new UnityException("Number of moves is 0!");
            }
            // Returns false when fewer moves are recorded than requested; a request for 0 moves
            // throws above.
            if(numberOfMoves > lastNonPowerUpHintTypes.Count) {
                return false;
            }
            List<HintPowerUp.HintType?> buffer = new List<HintPowerUp.HintType?>(lastNonPowerUpHintTypes);
            // Example: buffer Magic, null, ResetDeck with types DrawCard and ResetDeck. With
            // numberOfMoves 2, firstIndex is 1, index 2 passes and the null at 1 passes, so the
            // result is true. With 3, index 0 is Magic, so the result is false.
            int firstIndex = buffer.Count - Mathf.Min(buffer.Count,numberOfMoves);
            
            for (int index = buffer.Count - 1; index >= firstIndex; index--) {
                var type = buffer[index];
                if (type != null && !requiredTypes.Contains(type.Value))
                {
                    return false;
                }
            }

            return true;
        }

        public void LogLastNonPowerUpHintTypes()
        {
            string s = string.Empty;
            foreach (HintPowerUp.HintType? type in lastNonPowerUpHintTypes)
            {
                // For two entries this produces a line such as "Hints: 2 : : DrawCard: null".
                s += type == null ? ": null" : ": " + type.ToString();
            }
            Logger.Info("Hints: " + lastNonPowerUpHintTypes.Count + " : " + s);
        }
    }
}
