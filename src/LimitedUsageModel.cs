/*
 * Counts down a fixed number of uses and reports changes through two UnityEvents. Use decrements
 * quantityLeft, then raises AtQuantityUpdate, and raises AtDepletion once the count reaches zero.
 * Reset restores the original count and raises only AtQuantityUpdate. Exceptions from listeners
 * are logged rather than thrown, so the later steps still run.
 */
using UnityEngine.Events;
using Jalbelio.Base;
using UnityEngine;

[System.Serializable]
public class LimitedUsageModel : BelriLin
{
	public int quantityOriginal { get; private set; }
	public int quantityLeft{ get; private set; }

	public UnityEvent AtQuantityUpdate;
	public UnityEvent AtDepletion;
	protected string debugName;

	public LimitedUsageModel(int quantity, string debugName)
	{
		this.quantityOriginal = this.quantityLeft = quantity;
		this.debugName = debugName;
		AtQuantityUpdate = new UnityEvent ();
		AtDepletion = new UnityEvent ();

	}

	public void Use()
	{
		// A model built with quantity zero or less starts depleted. Calling Use on a depleted
		// model changes nothing and raises no event.
		if (IsDepleted ()) {
			Logger.Warn ("LimitedUsageModel " + debugName + " used but is depleted!!");
			return;
		}

		quantityLeft --;
		try
		{
			AtQuantityUpdate.Invoke();
		}catch(System.Exception e)
		{
			Debug.LogException(e);
		}
		try
		{
			// With quantity 1, the first Use raises AtDepletion. Any later Use returns early at
			// the check above, so AtDepletion does not fire again until Reset.
			if(IsDepleted())
			{
				Logger.Info("LimitedUsageModel " + debugName + " depleted");
				AtDepletion.Invoke();
			}
		}catch(System.Exception e)
		{
			Debug.LogException(e);
		}
		Logger.Info ("LimitedUsageModel " + debugName + " used, remaining " + quantityLeft);
	}

	/// <summary>
	/// Determines whether this instance is depleted.
	/// </summary>
	/// <returns><c>true</c> if this instance is depleted; otherwise, <c>false</c>.</returns>
	public bool IsDepleted()
	{
		return quantityLeft <= 0;
	}

	public void OverwriteOriginalQuantity(int newMaxQuantity)
	{
		// Only the cap changes here. quantityLeft stays as it is until Reset, and no event is
		// raised.
		quantityOriginal = newMaxQuantity;
	}

	public void Reset()
	{
		quantityLeft = quantityOriginal;
		try
		{
			AtQuantityUpdate.Invoke();
		}catch(System.Exception e)
		{
			Debug.LogException(e);
		}
	}
}
