namespace HintPowerUp
{
	/// <summary>
	/// A condition that evaluates moving the discard's top card onto a pile.
	/// </summary>
	public interface IDiscardPileCondition : ICondition
	{
	}
}
