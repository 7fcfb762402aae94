namespace DRADAFEN.UnityIAP
{
	/// <summary>
	/// Receipt validation of a finished store purchase. The server-side check has no endpoint
	/// here, so a store success stays a success, unless the debug menu asked the next validation
	/// to fail: that purchase then ends notValid (its goods were already granted).
	/// </summary>
	public static class UnityIAPValidator
	{
		public static bool failNextValidation;

		public static PurchaseResult Validate(PurchaseResult storeResult)
		{
			if (failNextValidation && storeResult == PurchaseResult.success)
			{
				failNextValidation = false;
				return PurchaseResult.notValid;
			}
			return storeResult;
		}
	}
}
