namespace HintPowerUp
{
	/// <summary>
	/// A condition that evaluates moving a pile's top card onto a foundation.
	/// </summary>
	public interface IPileFoundationCondition : ICondition
	{
	}
}
