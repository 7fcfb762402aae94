/*
 * Contract that returns whether the move in a MovePayload is valid.
 */
namespace Jalbelio.BoardV2
{
    public interface IMoveValidator
    {
        bool ValidateMove(MovePayload movePayload);
    }
}
