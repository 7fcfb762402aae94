/// <summary>
/// The score keeper of one player's board (PlayerScore, PlayerScoreTower); PlayerManagers holds
/// it under this type.
/// </summary>
public interface IPlayerScore
{
}
