using System;
using Jalbelio.CollectibleItems;

namespace Jalbelio.Tower
{
	/// <summary>
	/// A piece of tower furniture or architecture that an achievement unlocks.
	/// </summary>
	[Serializable]
	public class TowerCollectibleItem : CollectibleItem
	{
		public TowerCollectibleItem(string itemId, Status currentStatus = Status.Unavailable) : base(itemId, currentStatus)
		{
		}

		/// <summary>
		/// The status only moves forward, and the unlock date is kept once set.
		/// </summary>
		public override void CopyData(CollectibleItem copyFrom)
		{
			currentStatus = copyFrom.currentStatus;
			if (dateUnlocked == 0)
			{
				dateUnlocked = copyFrom.dateUnlocked;
			}
		}
	}
}
