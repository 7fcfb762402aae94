/*
 * Plays no sound for an opponent's board. Valid moves, invalid moves and finished animations are
 * each overridden with an empty handler.
 */
namespace Jalbelio.BoardV2.Sound
{
    public class OpponentSoundPlayer : SoundPlayer
    {
        public OpponentSoundPlayer(SolitaireBoardModel boardModel) : base(boardModel)
        {
        }

        protected override void AtValidMove(MovePayload movePayload)
        {
        }

        protected override void AtInvalidMove(MovePayload movePayload)
        {
        }

        protected override void AtAnimationFinished(MovePayload movePayload)
        {
        }
    }
}
