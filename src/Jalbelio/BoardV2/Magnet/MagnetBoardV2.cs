/*
 * Runs an automatic magnet that sends playable cards to the foundations one move at a time while
 * its module setting is on. Game start, pause, resume and stop events switch flags. StartMagnet
 * tries each tableau pile's face-up top card, then the discard top, and gives the first
 * foundation-legal card to the board as a Magnet payload. The end of each card move's processing
 * calls StartMagnet again, so moves chain until none is legal. Autowin, all cards sent, or game
 * stop set isStopped and remove every listener, while a draw-deck reset pauses the chain until its
 * animation ends.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.BoardV2.Magnet;
using Jalbelio.Events;
using UnityEngine;

namespace Jalbelio.BoardV2.Magnet
{
    public class MagnetBoardV2 : SolitaireBoardComponent, IMoveCallbackListener
    {
        /// <summary>
        /// Read once at construction; IsEnabled depends on it.
        /// </summary>
        private MagnetMHModule module;
        private bool isGameStarted = false;
        /// <summary>
        /// Local pause, set by Pause (e.g. during a draw-deck reset) and cleared by Resume or at
        /// game start.
        /// </summary>
        private bool isPaused = false;
        /// <summary>
        /// Game-level pause, driven only by PauseGame and ResumeGame events.
        /// </summary>
        private bool isGamePaused = false;
        /// <summary>
        /// Set once autowin runs with no face-down cards left; it then blocks StartMagnet.
        /// </summary>
        private bool playerSendAllCards = false;
        /// <summary>
        /// Default delay in seconds before a magnet move that does not follow a magic move.
        /// </summary>
        protected float cardTapDelay = 0.3f;
        protected float smallDelay = 0.1f;

        /// <summary>
        /// Once true it is never cleared in this class, and each entry point returns early.
        /// </summary>
        public bool isStopped { get; private set; }

        public MagnetBoardV2(SolitaireBoardModel boardModel) : base(boardModel)
        {
            module = BelriLin.GetMHModule<MagnetMHModule>();
            AttachEventsListeners();
        }

        public void AttachEventsListeners()
        {
            // If the magnet is disabled at construction, no game listeners are attached, so it
            // never runs for this board.
            if (!IsEnabled())
            {
                return;
            }
            EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
            EventBus.Instance.AddListener<GameChannel.PauseGame>(this, AtPauseGame);
            EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, AtResumeGame);
            EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
        }

        private void AtStartGame(GameChannel.StartGame e)
        {
            isGameStarted = true;
            isGamePaused = false;
            // Board-bus listeners are added at each game start, after StopMagnet may have cleared
            // them.
            myBoard.myBus.AddListener<BoardChannel.AutoWin>(this, AtAutoWin);
            myBoard.myBus.AddListener<BoardChannel.CheckFaceDownCards>(this, AtCheckFaceDownCards);
            myBoard.myBus.AddListener<BoardChannel.PlayerSentAllCards>(this, AtPlayerSentAllCards);
            // The first attempt runs after smallDelay (0.1 s), with a new, otherwise unset payload
            // as its source.
            var seq = DOTween.Sequence();
            seq.AppendInterval(smallDelay);
            seq.AppendCallback(() =>
            {
                isPaused = false;
                StartMagnet(new MovePayload());
            });
            seq.Play();
        }

        private void AtPauseGame(GameChannel.PauseGame e)
        {
            if (isGameStarted)
            {
                isGamePaused = true;
                Pause();
            }
        }

        private void AtResumeGame(GameChannel.ResumeGame e)
        {
            if (isGameStarted)
            {
                isGamePaused = false;
                Resume();
            }
        }

        private void AtBeforeStopGame(GameChannel.BeforeStopGame e)
        {
            // The magnet is stopped before the game flags are cleared.
            StopMagnet();
            isGameStarted = false;
            isGamePaused = false;
        }

        private void AtPlayerSentAllCards(BoardChannel.PlayerSentAllCards e)
        {
            StopMagnet();
        }

        private void AtAutoWin(BoardChannel.AutoWin e)
        {
            StopMagnet();
        }

        private void AtCheckFaceDownCards(BoardChannel.CheckFaceDownCards e)
        {
            // Requires the magnet enabled, no face-down cards left, and autowin running.
            if (IsEnabled() && !e.hasFaceDownCards && myBoard.managers.autoWin != null && myBoard.managers.autoWin.isRunning)
            {
                playerSendAllCards = true;
                StopMagnet();
            }
        }

        /// <summary>
        /// Pause only sets the flag; an already scheduled move still runs, and the next StartMagnet
        /// call returns early.
        /// </summary>
        public void Pause()
        {
            if(!isPaused)
            {
                isPaused = true;
            }
        }

        /// <summary>
        /// Passing null to StartMagnet means the move gets the plain cardTapDelay with no inherited
        /// delay.
        /// </summary>
        public void Resume(float delay = 0)
        {
            if (isPaused)
            {
                if (delay > 0)
                {

                    var seq = DOTween.Sequence();
                    seq.AppendInterval(delay);
                    seq.AppendCallback(() =>
                    {
                        isPaused = false;
                        StartMagnet(null);
                    });
                    seq.Play();

                }
                else
                {
                    isPaused = false;
                    StartMagnet(null);
                }
            }
        }

        /// <summary>
        /// Callbacks go on every payload while enabled, including the magnet's own payloads.
        /// </summary>
        public void AttachListeners(MovePayload movePayload)
        {
            if(!IsEnabled())
            {
                return;
            }
            movePayload.validCallback += AtValidMove;
            movePayload.animationFinished += AtAnimationFinished;
            movePayload.processingFinished += AtProcessingFinished;
        }

        private void AtValidMove(MovePayload movePayload)
        {
            if (movePayload.moveCardSource == MovePayload.Source.Magnet)
            {
                // Cards are locked during a magnet move and unlocked at its animation end, keyed
                // by the payload. This happens before the isStopped check, so the pair still
                // matches after a stop.
                myBoard.managers.inputBlocker.LockItem(InputBlocker.BlockedComponent.Cards, movePayload);
            }

            if (isStopped == true)
            {
                return;
            }

            // A draw-deck reset pauses the chain so no magnet move runs during it.
            if (movePayload.moveCardType == MovePayload.Type.DrawDeckReset)
            {
                Pause();
                return;
            }
        }

        private void AtAnimationFinished(MovePayload movePayload)
        {
            if (movePayload.moveCardSource == MovePayload.Source.Magnet)
            {
                myBoard.managers.inputBlocker.UnlockItem(InputBlocker.BlockedComponent.Cards, movePayload);
            }

            if (isStopped == true)
            {
                return;
            }

            if (movePayload.moveCardType == MovePayload.Type.DrawDeckReset)
            {
                // The chain resumes 0.1 s after the reset's animation ends.
                Resume(smallDelay);
            }
        }

        private void AtProcessingFinished(MovePayload movePayload)
        {
            if (isStopped == true)
            {
                return;
            }
          
            // Only card moves continue the chain; other payload types do not start a new magnet
            // attempt.
            if (movePayload.IsCardMove())
            {
                StartMagnet(movePayload);
            }
        }

        /// <summary>
        /// Start magnet move logic
        /// </summary>
        private void StartMagnet(MovePayload movePayload)
        {
            if (isPaused)
            {
                return;
            }

            if (isStopped == true)
            {
                return;
            }

            // Every condition must hold. A failed check simply ends the chain until the next
            // processed card move or Resume.
            if (isGameStarted && IsEnabled() && !isGamePaused && !playerSendAllCards && myBoard != null && myBoard.myBus != null && myBoardView != null)
            {
                // first try with tableau, just first card in pile
                // than try with deck
                if (DoTableuMove(movePayload) || DoDeckDiscardMove(movePayload))
                {
                    // Tableau piles are tried first, and the discard pile only when no tableau
                    // move was made.
                    return;
                }
            }
        }

        private void StopMagnet()
        {
            // Only the first call acts, so repeated stop events are harmless.
            if (!isStopped)
            {
                isStopped = true;
                isPaused = false;
                if (myBoard != null && myBoard.myBus != null)
                {
                    myBoard.myBus.RemoveAllListeners(this);
                }
                EventBus.Instance.RemoveAllListeners(this);
            }
        }

        /// <summary>
        /// Method that check every card in tableau, just first face up if it posible it will do required move
        /// </summary>
        /// <returns></returns>
        private bool DoTableuMove(MovePayload sourceMovePayload)
        {
            // Scans tableau piles in order, and each foundation for their face-up top card, and
            // makes at most one move. Start delay is the source's delay when it was a magnet move,
            // plus cardTapDelay, or the magic animation time after a magic move. Example: magnet
            // moves in a row get 0.3, 0.6, then 0.9 s.
            if (isStopped == true)
            {
                return false;
            }
            List<Pile> tableauPiles = myBoard.boardController.boardState.GetTableauPiles();
            var foundationPiles = myBoard.boardController.boardState.GetFoundations();
            foreach (Pile tableauPile in tableauPiles)
            {
                var c = tableauPile.GetLastCard();
                if (c != null && c.face == Card.Face.Up)
                {
                    foreach (var foundationPile in foundationPiles)
                    {
                        if (myBoard.boardController.cardRules.CanAddCards(new List<Card>() { c }, tableauPile, foundationPile))
                        {
                            MovePayload payload = MovePayload.Magnet(c);
                            float sourceAnimationDelay = 0f;
                            if (sourceMovePayload != null && sourceMovePayload.moveCardSource == MovePayload.Source.Magnet)
                            {
                                sourceAnimationDelay = sourceMovePayload.animationStartDelay;
                            }
                            var animationDelay = cardTapDelay;
                            if (sourceMovePayload != null && sourceMovePayload.IsMagicMove())
                            {
                                if (myBoard.boardAnimator.revealMagicCardAnimation)
                                {
                                    // With reveal animation on, the reveal duration is counted
                                    // twice plus the card move time. For example, a reveal of 0.25
                                    // and a move of 0.4 give 0.9 s.
                                    animationDelay = (myBoard.boardAnimator.magicCardRevealDuration + myBoard.boardAnimator.magicCardRevealDuration + myBoard.boardAnimator.GetCardAnimationDuration(sourceMovePayload));
                                }
                                else
                                {
                                    animationDelay = myBoard.boardAnimator.GetCardAnimationDuration(sourceMovePayload);
                                }
                            }
                            payload.animationStartDelay = sourceAnimationDelay + animationDelay;

                            myBoard.ProcessMovePayload(payload);
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Metod that check discard deck is there is possible move end it do it, 
        /// </summary>
        /// <returns></returns>
        private bool DoDeckDiscardMove(MovePayload sourceMovePayload)
        {
            // Same as the tableau step, but for the discard pile's face-up top card, with the same
            // delay rules.
            if (isStopped == true)
            {
                return false;
            }
            List<Pile> foundationPiles = myBoard.boardController.boardState.GetFoundations();
            Pile discardDeck = myBoard.boardController.boardState.GetDiscardPile();
            var discardFaceUpCard = discardDeck.GetLastCard();
            if (discardFaceUpCard != null && discardFaceUpCard.face == Card.Face.Up)
            {
                foreach (var foundationPile in foundationPiles)
                {
                    if (myBoard.boardController.cardRules.CanAddCards(new List<Card>() { discardFaceUpCard }, discardDeck, foundationPile))
                    {
                        MovePayload payload = MovePayload.Magnet(discardFaceUpCard);
                        float sourceAnimationDelay = 0f;
                        if (sourceMovePayload != null && sourceMovePayload.moveCardSource == MovePayload.Source.Magnet)
                        {
                            sourceAnimationDelay = sourceMovePayload.animationStartDelay;
                        }
                        var animationDelay = cardTapDelay;
                        if (sourceMovePayload != null && sourceMovePayload.IsMagicMove())
                        {
                            if (myBoard.boardAnimator.revealMagicCardAnimation)
                            {
                                animationDelay = (myBoard.boardAnimator.magicCardRevealDuration + myBoard.boardAnimator.magicCardRevealDuration + myBoard.boardAnimator.GetCardAnimationDuration(sourceMovePayload));
                            }
                            else
                            {
                                animationDelay = myBoard.boardAnimator.GetCardAnimationDuration(sourceMovePayload);
                            }
                        }
                        payload.animationStartDelay = sourceAnimationDelay + animationDelay;
                        myBoard.ProcessMovePayload(payload);
                        return true;
                    }
                }
            }
            return false;
        }

        public bool IsEnabled()
        {
            // All three must hold: the module exists, it is enabled, and its magnet setting is on.
            return module != null && module.enabled.AsBool && module.has_magnet_setting.AsBool;
        }

        protected override void CustomRelease()
        {
            // Releasing the component stops the magnet and drops all its listeners.
            StopMagnet();
        }
    }
}
