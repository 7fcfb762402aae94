/*
 * Contract that animates a move described by a MovePayload.
 */
namespace Jalbelio.BoardV2
{
    public interface IMoveAnimator
    {
        void Animate(MovePayload movePayload);
    }
}
