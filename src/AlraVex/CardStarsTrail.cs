using UnityEngine;

namespace AlraVex
{
	[SerializeField]
	public enum CardStarsTrail
	{
		/// <summary>
		/// STARS_TRAIL_ENABLED is 0, so a default value has the trail enabled.
		/// </summary>
		STARS_TRAIL_ENABLED,								// Card has stars trail enabled
        STARS_TRAIL_DISABLED								// Card has stars trail disabled
	}
}
