/*
 * Contract that evaluates a whole board model for a Hint, where HintPowerUp.ICondition takes two
 * piles.
 */
namespace Jalbelio.BoardV2.Hint
{
	public interface IHintCondition
	{
		Hint Evaluate(SolitaireBoardModel boardModel);
	}
}
