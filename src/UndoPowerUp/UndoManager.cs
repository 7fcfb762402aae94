/*
 * Records undoable card moves for one player's board and plays them back on request. It listens on
 * the board bus for moves before they are applied and for deck resets, pushes UndoData onto an
 * UndoHistory, and publishes UndoButtonChangeState to enable or disable the button. An
 * UndoActionEvent pops the newest entry and publishes a move back toward the original pile, marked
 * UNDO; AtMoveCardsFromPileToPile does not record moves with that mark. An optional
 * LimitedUsageModel caps undo use, and isBusy blocks a second undo while an animated one is
 * pending.
 */
using UnityEngine;
using Jalbelio.Base;
using AlraVex;
using Jalbelio.Events;

namespace UndoPowerUp
{
    public class UndoManager : BelriLin
    {
        private Player player;
        private SolitaireBoardModel boardModel;
        /// <summary>
        /// True from the start of an undo until its move has been published or, with animations,
        /// until the move's finish callback runs.
        /// </summary>
        private bool isBusy;
        protected UndoHistory undoHistory;
        /// <summary>
        /// Null means unlimited undos; otherwise each check consults IsDepleted, and a successful
        /// animated undo calls Use.
        /// </summary>
        public LimitedUsageModel limitedUsages;

        public bool isEnabled { get; private set; }


        public UndoManager(Player player, LimitedUsageModel limitedUsages = null)
        {
            boardModel = player.gameData.board;
            isEnabled = true;
            isBusy = false;
            undoHistory = new UndoHistory();
            this.limitedUsages = limitedUsages;
            this.player = player;
            AddListeners();
            ResetHistoryForUndo();

            // Claims a free moving pile and marks it reserved; construction fails with a
            // UnityException when none is free.
            reservedMovingPileFlat = boardModel.GetFirstFreeMovingPile(true);
            if (reservedMovingPileFlat == null)
            {
                throw new UnityException("Hint cannot GetFirstFreeMovingPile. I Want My Own Pile!!");
            }
            reservedMovingPileFlat.SetReserved("undoFlat");
        }

        public MovingPileModel reservedMovingPileFlat { get; protected set; }

        public void Enable()
        {
            // Re-adds listeners only when the manager was disabled, so repeated calls do not
            // register twice.
            if(isEnabled == false)
            {
                isEnabled = true;
                AddListeners();
            }
        }

        public void Disable()
        {
            if(isEnabled)
            {
                isEnabled = false;
                RemoveListeners();
            }
        }

        public bool HasAvailableMoves()
        {
            return undoHistory.HasAvailableMoves();
        }


        /// <summary>
        /// CALLBACKS
        /// </summary>

        private void AtSendToFoundationAnimationStarted(BoardChannel.SendToFoundationAnimationStarted e)
        {
            // The button goes inactive while a card animates to a foundation.
            boardModel.myBus.Publish(new BoardChannel.UndoButtonChangeState(false));
        }

        private void AtMoveCardsFromPileToPile(BoardChannel.MoveCardsFromPileToPileBeforeBoardAction moveEvent)
        {
            // Moves made before the deal is done, and rollback moves, are never recorded.
            if (boardModel.dealWasDone == false)
            {
                return;
            }

            if (moveEvent.isRollback)
            {
                return;
            }

            // Moves that the board's card rules flag clear the whole history instead of being
            // recorded.
            if(boardModel.cardRules.MoveShouldResetHistory(moveEvent))
            {
                ResetHistoryForUndo();
                return;
            }

            if (moveEvent.moveCardSource == BoardChannel.MoveCardSource.UNDO) //It is an undo move: Keep the undo button Enabled
            {
                // The button then reflects whether any entries remain; for example, it goes
                // inactive once the last entry has been popped.
                boardModel.myBus.Publish(new BoardChannel.UndoButtonChangeState(undoHistory.HasAvailableMoves()));
                return;
            }
            else if (moveEvent.toPile == moveEvent.fromPile) //Don't treat it as an Undo Event
            {
                return;
            }

            //Not undoable move
            if (moveEvent.toPile.pileType == CardPileType.Moving)
            {
                // Moves into a moving pile are skipped; the later move out of it is recorded, with
                // the original pile taken from GetOriginalFrom.
                return;
            }

            //Save into the history
            undoHistory.AddMoveToUndoHistory(new UndoData(moveEvent));

            // Recording a move publishes an enabled state unless the usage limit is depleted.
            EnableUndoButton();
        }

        private void AtDeckReset(BoardChannel.DeckReset reachedEvent)
        {
            // Stores the draw pile as originalDestination, the discard pile as originalSource, and
            // a copy of the draw pile's current cards as the moved cards.
            undoHistory.AddMoveToUndoHistory(new UndoData(boardModel.pileDraw, boardModel.pileDiscard, boardModel.pileDraw.cards));
            EnableUndoButton();
        }

        private void SetTouchInputLocked(bool locked)
        {
            //Reactivate input after try target deactivate to undo event
            GameObject touchInputLockerObj = GameObject.Find("TouchInputLayer");
            if (touchInputLockerObj != null)
            {
                var inputLockerImage = touchInputLockerObj.GetComponent<UnityEngine.UI.Image>();
                if (inputLockerImage != null)
                {
                    Log("unlock input", locked.ToString());
                    inputLockerImage.enabled = locked;
                }
            }
        }

        private void AtUndoAction(BoardChannel.UndoActionEvent e)
        {
            // Guards run in order: disabled, busy or animating board, powerup blockers, auto win,
            // depleted limit; each one logs and ignores the request.
            if (isEnabled == false || isBusy == true || boardModel.IsBoardBusyWithAnimation())
            {
                Logger.Warn("Ignored undo touch because isEnabled:" + isEnabled + " isBusy " + isBusy + " IsBoardBusyWithAnimation" + boardModel.IsBoardBusyWithAnimation());

                return;
            }

            if (boardModel.powerupBlockers > 0)
            {
                Logger.Warn("Ignored undo touch because powerupBlockers");
                return;
            }

            if(boardModel.autoWinRunning)
            {
                Logger.Info("Ignored magic touch because auto win is running");
                return;
            }

            if (limitedUsages != null && limitedUsages.IsDepleted())
            {
                Logger.Warn("Try to use undo but limitedUsages is deplated");
                return;
            }

            if (undoHistory.HasAvailableMoves())
            {
                FireUndoEventWithData(undoHistory.GetNextAvailableUndoMove(), e.payIfLimited);
            }
            else
            {
                Logger.Warn("Ignored undo touch because NO HasAvailableMoves");
                // An undo request with an empty history also publishes the disabled button state
                // again.
                ResetHistoryForUndo();
            }
        }

        private void FireUndoEventWithData(UndoData data, bool payIfLimited = true)
        {
            isBusy = true;

            // Deck-reset entries have the draw pile as originalDestination, so this branch moves
            // the draw pile's cards back to the discard pile.
            if (data.originalDestination.pileType == CardPileType.Deck_Draw) //Is a Deck reset
            {
                // The draw pile's list is reversed in place and its cards turned face up before
                // the move; for example, a list A, B, C becomes C, B, A.
                data.originalDestination.cards.Reverse(); //Reverse the stack
                foreach (Card card in data.originalDestination.cards) //Turn cards FaceUp
                {
                    card.TurnFaceUp(false);
                }

                if (boardModel.moveWithAnimations)
                {
                    var event_move = new BoardChannel.MoveCardsFromPileToPileWithAnimation(new System.Collections.Generic.List<Card>(data.originalDestination.cards), data.originalDestination, data.originalSource, BoardChannel.MoveCardSource.UNDO, false);
                    // The animated move carries a copy of the card list and uses the board's
                    // deckResetMovingPile.
                    event_move.useReservedMovingPile = boardModel.deckResetMovingPile;
                    boardModel.myBus.Publish(event_move);
                }
                else
                {
                    boardModel.myBus.Publish(new BoardChannel.MoveCardsFromPileToPile(data.originalDestination.cards, data.originalDestination, data.originalSource, BoardChannel.MoveCardSource.UNDO, false, false, false));
                }

                boardModel.myBus.Publish(new BoardChannel.UndoDeckReset());
                // This branch finishes synchronously: isBusy is cleared right after publishing,
                // without waiting for any animation.
                isBusy = false;
            }
            else
            {
                // Turns the card uncovered by the original move face down again before the cards
                // return on top of it.
                if (data.shouldTurnLastCardDownOnDestination && data.originalSource.pileType != CardPileType.Deck_Draw)
                {
                    data.originalSource.TurnFaceDownLastCard();
                }

                BoardChannel.AtFinish callback = (wasSuccess) =>
                {
                    if (wasSuccess)
                    {
                        boardModel.myBus.Publish(new BoardChannel.UndoActionEventValid());

                        // When the cards go back to the draw pile, the first moved card is turned
                        // face down.
                        if (data.originalSource.pileType == CardPileType.Deck_Draw)
                        {
                            data.movedCards[0].TurnFaceDown();
                        }

                        if (limitedUsages != null && payIfLimited)
                        {
                            limitedUsages.Use();
                            if (limitedUsages.IsDepleted()) //Disable Undo Button
                            {
                                DisableUndoButton();
                            }
                        }
                    }
                    else
                    {
                        // On failure, the source pile's top card is turned back (down for the draw
                        // pile, up again if it was turned down above), the entry returns to the
                        // history, and the button is enabled again.
                        if (data.originalSource.pileType == CardPileType.Deck_Draw)
                        {
                            data.originalSource.TurnFaceDownLastCard();
                        }
                        else if (data.shouldTurnLastCardDownOnDestination)
                        {
                            data.originalSource.TurnFaceUpLastCard(false);
                        }
                        undoHistory.AddMoveToUndoHistory(data);
                        EnableUndoButton();
                    }
                    isBusy = false;
                };

                if (boardModel.moveWithAnimations)
                {
                    boardModel.myBus.Publish(new BoardChannel.MoveCardsFromPileToPileWithAnimation(data.movedCards, data.originalDestination, data.originalSource, BoardChannel.MoveCardSource.UNDO, callback, false));
                }
                else
                {
                    // Without animations, UndoActionEventValid is published before the move and no
                    // finish callback is used, so isBusy clears at once.
                    boardModel.myBus.Publish(new BoardChannel.UndoActionEventValid());
                    boardModel.myBus.Publish(new BoardChannel.MoveCardsFromPileToPile(data.movedCards, data.originalDestination, data.originalSource, BoardChannel.MoveCardSource.UNDO, false, false, false));
                    isBusy = false;
                }
            }
        }

        public void ResetHistoryForUndo()
        {
            Log("ResetHistoryForUndo");
            undoHistory.ResetUndoHistory();
            // Also called from the constructor, so a new manager starts with an empty history and
            // an inactive button.
            DisableUndoButton();
        }

        private void EnableUndoButton()
        {
            // A depleted usage limit keeps the button inactive even after new moves are recorded.
            if (limitedUsages != null)
            {
                if (limitedUsages.IsDepleted())
                {
                    return;
                }
            }
            boardModel.myBus.Publish(new BoardChannel.UndoButtonChangeState(true));
        }

        private void DisableUndoButton()
        {
            boardModel.myBus.Publish(new BoardChannel.UndoButtonChangeState(false));
        }

        private void AddListeners()
        {
            boardModel.myBus.AddListener<BoardChannel.UndoActionEvent>(this, AtUndoAction);
            boardModel.myBus.AddListener<BoardChannel.SendToFoundationAnimationStarted>(this, AtSendToFoundationAnimationStarted);
            boardModel.myBus.AddListener<BoardChannel.MoveCardsFromPileToPileBeforeBoardAction>(this, AtMoveCardsFromPileToPile);

            EventBus.Instance.AddListener<GameChannel.PauseGame>(this, AtPauseGame);
            EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, AtResumeGame);
            EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
        }

        private void RemoveListeners()
        {
            // Removes every listener this object has on both buses, including pause, resume and
            // stop.
            boardModel.myBus.RemoveAllListeners(this);
            EventBus.Instance.RemoveAllListeners(this);
        }

        /// <summary>
        /// GAME CALLBACKS
        /// </summary>
        public void AtPauseGame(GameChannel.PauseGame e)
        {
            // Pause and resume only flip isEnabled; listeners stay attached, so moves are still
            // recorded while the game is paused.
            isEnabled = false;
        }

        public void AtResumeGame(GameChannel.ResumeGame e)
        {
            isEnabled = true;
        }

        public void AtBeforeStopGame(GameChannel.BeforeStopGame e)
        {
            try
            {
                isEnabled = false;
                // Stopping drops the usage limit and all listeners; Enable would re-add the
                // listeners but not the limit.
                limitedUsages = null;
                RemoveListeners();
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// /LOG
        /// </summary>
        public override string ToString()
        {
            return "UndoManager enabled = " + isEnabled + " for player " + player.ToString() + " has " + undoHistory.GetAvailableMovesCount() + " available undo moves";
        }


    }
}
