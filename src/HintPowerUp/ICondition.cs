using AlraVex;

namespace HintPowerUp
{
	/// <summary>
	/// ICondition is an interface that should be extended to define
	/// the logic behind each of the possible Hints in the Hint Power-Up.
	/// </summary>
	public interface ICondition
	{

		/// <summary>Extend this method to implement your logic for the desired Hint.</summary>
		/// <param name="firstPile">The <b>AlraVex.CardPileModel</b> of the
		/// first CardPile to be analyzed for a Hint.</param>
		/// <param name="secondPile">The <b>AlraVex.CardPileModel</b> of the
		/// second CardPile to be analyzed for a Hint.</param>
		/// <returns>
		/// Returns a <b>HintPowerUp.Hint.Hint</b>
		/// with the appropriate values for the desired
		/// Hint.
		/// </returns>
		Hint Evaluate(CardPileModel firstPile, CardPileModel secondPile);

	}
}
