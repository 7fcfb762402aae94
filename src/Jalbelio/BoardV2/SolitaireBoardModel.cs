/*
 * Runs every card move of one board through a single pipeline. The constructor picks an animator,
 * uses it as the drag handler, builds the controller and the pause queue, and subscribes to the
 * board's own bus and the global bus. ProcessMovePayload attaches listeners from the managers,
 * asks every validator, applies valid moves through the controller, fires the payload callbacks,
 * animates, then calls CheckFaceDownCards. That check can feed follow-up turn-over moves back into
 * ProcessMovePayload and then publishes the tableau face-down counts. Moves that arrive while the
 * game is paused wait in a queue that is replayed on resume, and a stop event unsubscribes the
 * model from both buses.
 */
using System.Collections.Generic;
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.BoardV2.Animations;
using Jalbelio.BoardV2.Hint;
using Jalbelio.Events;
using Jalbelio.TelvoZo;
using AlraVex;

namespace Jalbelio.BoardV2 {

    public class SolitaireBoardModel : BelriLin {
        public enum AnimatorType {
            Teleport,
            Animated,
            Opponent
        }

        /// <summary>
        /// Holds moves that arrived while the game was paused, in arrival order; AtResumeGame
        /// drains it first-in first-out and Release empties it.
        /// </summary>
        protected Queue<MovePayload> movePayloadQueue;
        /// <summary>
        /// Assigned the same object as boardAnimator in the constructor, so drag input and move
        /// animation go through one instance.
        /// </summary>
        public BoardDragHandler     dragHandler;

        public BoardAnimatorWithoutAnimations boardAnimator;
        public BoardController                boardController;
        public SolitaireBoardManagers         managers;
        public MultipleSolitaireBoardManagers sharedManagers;

        public Player player;

        public IEventBus myBus;

        public SolitaireBoardModel( AnimatorType animatorType ) : base() {
            myBus = EventBus.BusFactory();

            // Animated and Opponent build subclasses stored in the base-typed field; any other
            // enum value throws, so adding a member requires a new case here.
            switch ( animatorType ) {
                case AnimatorType.Teleport:
                    boardAnimator = new BoardAnimatorWithoutAnimations( this );
                    break;
                    
                case AnimatorType.Animated:
                    boardAnimator = new BoardAnimator( this );
                    break;
                    
                case AnimatorType.Opponent:
                    boardAnimator = new BoardAnimatorOpponent( this );
                    break;
                default:
                    throw new System.NotImplementedException();
            }

            dragHandler = boardAnimator;

            // Virtual call from the base constructor: an override runs before a subclass
            // constructor body, so it cannot rely on fields that body sets.
            InitController();

            movePayloadQueue = new Queue<MovePayload>();

            AddListeners();
        }

        protected virtual void InitController() {
            boardController = new BoardController( this );
        }

        private void AddListeners() {
            // Board events come from this board's own bus, while stop, pause and resume come from
            // the global bus instance.
            myBus.AddListener<BoardChannel.PlayerSentAllCards>( this, AtPlayerSentAllCards );

            Events.EventBus.Instance.AddListener<GameChannel.StopGame>( this, AtStopGame );

            Events.EventBus.Instance.AddListener<GameChannel.PauseGame>( this, AtPauseGame );
            Events.EventBus.Instance.AddListener<GameChannel.ResumeGame>( this, AtResumeGame );
        }

        private void RemoveListeners() {
            myBus.RemoveAllListeners( this );
            Events.EventBus.Instance.RemoveAllListeners( this );
        }

        /// <summary>
        /// Yields one PlayingCard per value and suit pair, grouped by value: every suit of the
        /// first value, then every suit of the next, so the count is values times suits.
        /// </summary>
        public List<Card> CreateCards() {
            List<Card> cards = new List<Card>();
            foreach (PlayingCard.Value value in PlayingCard.Values) {
                foreach (PlayingCard.Suit suit in PlayingCard.Suits) {
                    cards.Add(new PlayingCard(this, suit, value));
                }
            }

            return cards;
        }

        /// <summary>
        /// Returns true for a paused move even though it has not been validated yet; it is only
        /// queued and runs later through AtResumeGame.
        /// </summary>
        public bool ProcessMovePayload( MovePayload movePayload ) {
        
            if ( GameKlondikeBase.Instance.gamePaused ) {
                movePayloadQueue.Enqueue( movePayload );
                return true;
            }

            // Listeners are attached before validation so they receive whichever valid or invalid
            // callback fires below.
            if ( managers != null ) {
                foreach ( IMoveCallbackListener m in managers.GetMoveListeners() ) {
                    m.AttachListeners( movePayload );
                }
            }

            if ( sharedManagers != null ) {
                foreach ( IMoveCallbackListener m in sharedManagers.GetMoveListeners() ) {
                    m.AttachListeners(movePayload);
                }
            }

            // Validators run in this order: managers, shared managers, controller, animator.
            var validatorsList = new List<IMoveValidator>();

            if ( managers != null ) {
                validatorsList.AddRange( managers.GetMoveValidators() );
            }

            if ( sharedManagers != null ) {
                validatorsList.AddRange( sharedManagers.GetMoveValidators() );
            }

            validatorsList.Add( boardController );
            validatorsList.Add( boardAnimator );

            // Every validator runs even after an earlier rejection, so rejectedBy collects all
            // rejecting type names, e.g. "BoardController,BoardAnimator,". Because the result is
            // ANDed, a payload that arrives with isValid false stays invalid.
            foreach ( IMoveValidator validator in validatorsList ) {
                bool tempBool = validator.ValidateMove( movePayload );

                if ( !tempBool ) {
                    movePayload.rejectedBy += validator.GetType().Name + ",";
                }

                movePayload.isValid = movePayload.isValid && tempBool;
            }
            
            if ( movePayload.isValid ) {
                boardController.DoMove( movePayload );

                // The board snapshot is stored only for sources other than Hint, PlayerInitiated
                // and PlayerHelper.
                if ( movePayload.moveCardSource != MovePayload.Source.Hint && movePayload.moveCardSource != MovePayload.Source.PlayerInitiated && movePayload.moveCardSource != MovePayload.Source.PlayerHelper ) {
                    movePayload.boardStateAfter = boardController.boardState.Clone();
                }
                
                movePayload.TriggerValidCallback();
            }
            else {
                movePayload.TriggerInvalidCallback();
            }

            // Animation runs for rejected moves too, so the animator sees every payload whether or
            // not it was applied.
            boardAnimator.Animate( movePayload );

            // Any follow-up turn-over moves are fully processed here, after this move's animation
            // call but before its process-finished callback fires.
            CheckFaceDownCards( movePayload );

            // The after-face-change callback fires here only for valid moves that are not
            // themselves a face change.
            if ( movePayload.isValid && !movePayload.IsCardFaceChange() ) {
                movePayload.TriggerAfterCardFaceChangeCallback();
            }
            
            movePayload.TriggerProcessFinishedCallback();

            // Read before FinishedProcessing so the returned value is the validation result
            // whatever that call does to the payload.
            bool isValid = movePayload.isValid;

            movePayload.FinishedProcessing();
            
            return isValid;
        }

        /// <summary>
        /// Hint payloads are dropped rather than queued while paused. The face-down check is not
        /// run for them.
        /// </summary>
        public bool ProcessMovePayload( Hint.Hint hintMovePayload ) {
        
            if ( GameKlondikeBase.Instance.gamePaused ) {
                return false;
            }


            if ( managers != null ) {
                foreach ( IMoveCallbackListener m in managers.GetMoveListeners() ) {
                    m.AttachListeners( hintMovePayload );
                }
            }

            if ( sharedManagers != null ) {
                foreach ( IMoveCallbackListener m in sharedManagers.GetMoveListeners() ) {
                    m.AttachListeners(hintMovePayload);
                }
            }

            // Only the controller is consulted here, and its result does not gate what follows:
            // the valid callback and the animation run in every unpaused case.
            boardController.ValidateMove( hintMovePayload );

            hintMovePayload.TriggerValidCallback();

            boardAnimator.Animate( hintMovePayload );
            
            return true;
        }

        /// <summary>
        /// Invalid moves are checked only when they are a DragEnd. Valid moves are checked unless
        /// they are a DragStart, a face change, hint-sourced or a BatteryRefill. For example, an
        /// invalid PileToPile gives false and a valid PileToPile gives true.
        /// </summary>
        private bool ShouldCheckFaceDownCards( MovePayload movePayload ) {
            bool shouldCheck = true;
            if ( !movePayload.isValid ) {
                if ( movePayload.moveCardType == MovePayload.Type.DragEnd ) {
                    shouldCheck = true;
                }
                else {
                    shouldCheck = false;
                }
            }
            else if ( movePayload.moveCardType == MovePayload.Type.DragStart ||
                      movePayload.IsCardFaceChange()                         ||
                      movePayload.moveCardSource == MovePayload.Source.Hint  || 
                      movePayload.moveCardType == MovePayload.Type.BatteryRefill ) {
                shouldCheck = false;
            }
            
            return shouldCheck;
        }

        private void CheckFaceDownCards( MovePayload movePayload ) {
            if ( !ShouldCheckFaceDownCards( movePayload ) ) {
                return;
            }

            int plzelCount = 0;
            int lightCardCount = 0;

            // Undo moves only republish the face-down counts. No cards are turned.
            if ( movePayload.moveCardType == MovePayload.Type.Undo || movePayload.moveCardSource == MovePayload.Source.Undo ) {
                plzelCount = boardController.boardState.TableauCardCount( Card.Face.Down, Card.Type.PlayingCard );
                lightCardCount = boardController.boardState.TableauCardCount( Card.Face.Down, Card.Type.LightCard );
                myBus.Publish( new BoardChannel.CheckFaceDownCards (plzelCount + lightCardCount > 0, plzelCount, lightCardCount) );
                return;
            }
            
            // Cards recycled from the discard pile back to the draw pile, through a reset or a
            // direct discard-to-draw move, are each turned face down in their new pile.
            if ( movePayload.moveCardType == MovePayload.Type.DrawDeckReset || 
                 (movePayload.moveCardType == MovePayload.Type.PileToPile && movePayload.source.type == Pile.Type.DeckDiscard && movePayload.destination.type == Pile.Type.DeckDraw ) ) {

                foreach ( Card card in movePayload.cards ) {
                    MovePayload turnOver = MovePayload.TurnFaceDown( card, movePayload.destination );
                    turnOver.moveCardSource = movePayload.moveCardSource;
                    turnOver.animationStartDelay = movePayload.animationStartDelay;
                    ProcessMovePayload( turnOver );
                }
            }
            else if ( movePayload.moveCardType == MovePayload.Type.Magic || movePayload.moveCardType == MovePayload.Type.FreeMagic ) {

                foreach ( Card card in movePayload.cards ) {
                    MovePayload turnUp = MovePayload.TurnFaceUp( card, movePayload.destination );
                    turnUp.moveCardSource = movePayload.moveCardSource;
                    turnUp.animationStartDelay = movePayload.animationStartDelay;
                    ProcessMovePayload( turnUp );
                }
            }
            else {
                // Otherwise only the top cards of the source and destination are inspected. The
                // source is skipped when it is the Initial or LightDeck pile.
                List<Pile> piles = new List<Pile>();
                if (movePayload.source.type != Pile.Type.Initial && movePayload.source.type != Pile.Type.LightDeck) {
                    piles.Add( movePayload.source );
                }
                if (movePayload.destination != null) {
                    piles.Add( movePayload.destination );
                }

                foreach ( Pile pile in piles ) {
                    if ( pile.Count > 0 ) {
                        Card c = pile.GetLastCard();
                        // Outside the draw pile a face-down top card is turned up, and on the draw
                        // pile a face-up top card is turned down. Each follow-up copies the source
                        // and start delay of the triggering move so it animates in step with it.
                        if ( pile.type != Pile.Type.DeckDraw ) {
                            if ( c.face == Card.Face.Down ) {
                                MovePayload turnUp = MovePayload.TurnFaceUp( c, pile );
                                turnUp.moveCardSource = movePayload.moveCardSource;
                                turnUp.animationStartDelay = movePayload.animationStartDelay;
                                ProcessMovePayload( turnUp );
                            }
                        }
                        else if ( pile.type == Pile.Type.DeckDraw && c.face == Card.Face.Up ) {
                            MovePayload placeDeckOver = MovePayload.TurnFaceDown( c, pile );
                            placeDeckOver.moveCardSource = movePayload.moveCardSource;
                            placeDeckOver.animationStartDelay = movePayload.animationStartDelay;
                            ProcessMovePayload( placeDeckOver );
                        }
                    }
                }
            }

            // Counted after the follow-ups so the published figures include any cards just turned.
            // For example, 2 face-down playing cards and 1 light card publish (true, 2, 1).
            plzelCount = boardController.boardState.TableauCardCount( Card.Face.Down, Card.Type.PlayingCard );
            lightCardCount = boardController.boardState.TableauCardCount( Card.Face.Down, Card.Type.LightCard );
            myBus.Publish( new BoardChannel.CheckFaceDownCards (plzelCount + lightCardCount > 0, plzelCount, lightCardCount) );
        }

        public void AtStopGame( GameChannel.StopGame e ) {
            RemoveListeners();
        }

        /// <summary>
        /// Pausing needs no handling here because ProcessMovePayload reads gamePaused directly.
        /// </summary>
        private void AtPauseGame( GameChannel.PauseGame e ) { }
    
        private void AtResumeGame( GameChannel.ResumeGame e ) {
            // If there are moves that were attempted while the game is paused, make sure to process them.
            CheckBlockedCards();

            // Stops early if the game is paused again during the drain. A move processed while
            // paused is re-enqueued at the back of the queue.
            while ( movePayloadQueue != null && movePayloadQueue.Count > 0 && !GameKlondikeBase.Instance.gamePaused ) {
                var nextMove = movePayloadQueue.Dequeue();
                ProcessMovePayload( nextMove );
            }
        }

        /// <summary>
        /// Publishes every face-down tableau card as one count with the light-card count set to 0.
        /// By default it waits 0.1 s on a DOTween sequence before counting.
        /// </summary>
        public void CheckBlockedCards( bool withDelay = true ) {
            if ( withDelay ) {
                var seq = DOTween.Sequence();
                seq.AppendInterval( 0.1f );
                seq.AppendCallback( () => {
                    int cardsDown = boardController.boardState.TableauCardCount( Card.Face.Down );
                    myBus.Publish( new BoardChannel.CheckFaceDownCards (cardsDown > 0, cardsDown, 0) );
                } );
                seq.Play();
            }
            else {
                int cardsDown = boardController.boardState.TableauCardCount( Card.Face.Down );
                myBus.Publish( new BoardChannel.CheckFaceDownCards (cardsDown > 0, cardsDown, 0) );
            }
        }

        /// <summary>
        /// Relays the all-cards-sent event as a finished-game event for this board's player.
        /// </summary>
        private void AtPlayerSentAllCards( BoardChannel.PlayerSentAllCards e ) {
            myBus.Publish( new BoardChannel.UserFinishedGame( player, true, false ) );
        }

        /// <summary>
        /// Gives false when the rule module is absent.
        /// </summary>
        public bool OneWayFoundationsEnabled() {
            KlondikeCardRulesMHModule ruleSetModule = GetMHModule<KlondikeCardRulesMHModule>();
            if (ruleSetModule != null)
            {
                return ruleSetModule.one_way_foundations.AsBool;
            }

            return false;
        }

        /// <summary>
        /// Reads a different flag from the same rule module as OneWayFoundationsEnabled.
        /// </summary>
        public bool ResetUndoHistoryAtFoundationMove()
        {
            KlondikeCardRulesMHModule ruleSetModule = GetMHModule<KlondikeCardRulesMHModule>();
            return ruleSetModule.owf_undo_disabled.AsBool;
        }

        /// <summary>
        /// Clears this board's bus and the pending moves. Global-bus subscriptions are removed only
        /// by AtStopGame.
        /// </summary>
        public void Release() {
            boardAnimator.Release();
            managers.Release();
            managers = null;
            sharedManagers = null;
            
            myBus.ClearAllEventListeners();
            movePayloadQueue.Clear();
        }

        /// <summary>
        /// Throws when no player is set. The expression reduces to isLocalPlayer ||
        /// !isUsingOpponentBoard.
        /// </summary>
        public bool isLocalUser {
            get {
                if (player == null) {
                    throw new UnityEngine.UnityException("Check if player is null first!");
                }
                
                // For example, a remote player not on an opponent board counts as local, and a
                // remote player on an opponent board does not.
                return player.isLocalPlayer || (!player.isUsingOpponentBoard && !player.isLocalPlayer); 
            }
        }
    }

}
