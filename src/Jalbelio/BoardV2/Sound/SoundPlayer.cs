/*
 * Plays a board's move sounds by hooking the callbacks of each move as the board issues it:
 * validation plays the draw, deck flip, magic and undo sounds; a refusal plays the wrong-move
 * sound; and the end of the animation plays the placement sound once the card lands. The scene's
 * player arrives through a sticky provider request on the global event bus, so each sound is
 * skipped while it is still missing.
 */
using Jalbelio.Events;
using SoundName = Jalbelio.Sound.SoundPlayer.SoundName;

namespace Jalbelio.BoardV2.Sound
{
    /// <summary>
    /// Plays the move sounds of one board through the scene's sound player (Jalbelio.Sound): a
    /// draw, a card placed, the deck flipped, an undo, magic, and a wrong move. Hints and the
    /// replay of a saved round are silent.
    /// </summary>
    public class SoundPlayer : SolitaireBoardComponent, IMoveCallbackListener
    {
        /// <summary>
        /// Set by the provider answer and null until it comes; Play and PlayThrottled check it.
        /// </summary>
        private Jalbelio.Sound.SoundPlayer scenePlayer;

        public SoundPlayer(SolitaireBoardModel boardModel) : base(boardModel)
        {
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<Jalbelio.Sound.SoundPlayer>>(this, e => { scenePlayer = e.instance; });
        }

        public void AttachListeners(MovePayload movePayload)
        {
            // The dealer's moves are skipped as well, so the deal makes no sound; none of the
            // three handlers ever sees these moves.
            if (movePayload.moveCardSource == MovePayload.Source.Hint || movePayload.moveCardSource == MovePayload.Source.MoveHistoryDealer || movePayload.moveCardSource == MovePayload.Source.Dealer)
            {
                return;
            }
            movePayload.validCallback += AtValidMove;
            movePayload.invalidCallback += AtInvalidMove;
            movePayload.animationFinished += AtAnimationFinished;
        }

        protected virtual void AtValidMove(MovePayload movePayload)
        {
            // An undo plays one sound for the move it takes back, while the face changes reversed
            // with it stay silent.
            if (movePayload.moveCardSource == MovePayload.Source.Undo)
            {
                if (movePayload.moveCardType != MovePayload.Type.FaceUp && movePayload.moveCardType != MovePayload.Type.FaceDown)
                {
                    Play(SoundName.Undo);
                }
                return;
            }

            switch (movePayload.moveCardType)
            {
                case MovePayload.Type.DrawDeckReset:
                    Play(SoundName.FlipDeck);
                    break;
                case MovePayload.Type.Magic:
                case MovePayload.Type.FreeMagic:
                    Play(SoundName.Magic);
                    break;
                case MovePayload.Type.CardTap:
                case MovePayload.Type.DragEnd:
                case MovePayload.Type.PileToPile:
                    // Only a card leaving the draw pile plays a sound here; other taps and drops
                    // get their sound when they land.
                    if (movePayload.source != null && movePayload.source.type == Pile.Type.DeckDraw)
                    {
                        PlayThrottled(SoundName.CardDraw);
                    }
                    break;
            }
        }

        /// <summary>
        /// A refused tap or drop; a drag that never started is not a wrong move.
        /// </summary>
        protected virtual void AtInvalidMove(MovePayload movePayload)
        {
            if (movePayload.moveCardSource == MovePayload.Source.PlayerInput && (movePayload.moveCardType == MovePayload.Type.CardTap || movePayload.moveCardType == MovePayload.Type.DragEnd))
            {
                PlayThrottled(SoundName.WrongCardMove);
            }
        }

        /// <summary>
        /// The card lands: a card placed on a tableau pile or a foundation.
        /// </summary>
        protected virtual void AtAnimationFinished(MovePayload movePayload)
        {
            // Undo moves are left out because AtValidMove already played the undo sound for them.
            if (!movePayload.isValid || movePayload.moveCardSource == MovePayload.Source.Undo || movePayload.destination == null || !movePayload.IsCardMove())
            {
                return;
            }
            // Other destinations, such as the draw piles, play nothing.
            if (movePayload.destination.type == Pile.Type.Tableau || movePayload.destination.type == Pile.Type.Foundation)
            {
                Play(SoundName.PlaceCard);
            }
        }

        private void Play(SoundName soundName)
        {
            if (scenePlayer != null)
            {
                scenePlayer.Play(soundName);
            }
        }

        private void PlayThrottled(SoundName soundName)
        {
            if (scenePlayer != null)
            {
                scenePlayer.PlayThrottled(soundName);
            }
        }

        protected override void CustomRelease()
        {
            // Drops the provider listener added in the constructor, so a late answer no longer
            // sets scenePlayer.
            EventBus.Instance.RemoveAllListeners(this);
        }
    }
}
