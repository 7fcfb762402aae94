/*
 * Contract for storing the piggy bank quantity and purchase count.
 */
using Jalbelio.Base;

public abstract class PiggyBankStorageBase : BelriLin
{
	public abstract int PiggyBankQuantity { get; set; }

	public abstract int PiggyBankPurchaseNumber { get; set; }
}
