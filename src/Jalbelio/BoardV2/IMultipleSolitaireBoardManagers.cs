namespace Jalbelio.BoardV2
{
    /// <summary>
    /// Marks the managers shared by all boards of one game (bonus, end of game, scores), as
    /// against the managers of a single board.
    /// </summary>
    public interface IMultipleSolitaireBoardManagers
    {
    }
}
