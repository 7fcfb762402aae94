/*
 * Contract that attaches listeners for the move described by a MovePayload.
 */
namespace Jalbelio.BoardV2
{
    public interface IMoveCallbackListener
    {
        void AttachListeners(MovePayload movePayload);
    }
}
