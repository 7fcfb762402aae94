namespace HintPowerUp
{
	/// <summary>
	/// A condition that evaluates moving cards between two tableau piles.
	/// </summary>
	public interface IPilePileCondition : ICondition
	{
	}
}
