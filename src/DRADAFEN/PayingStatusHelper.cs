/*
 * Maps each PayingStatus tier to the integer code used for an API (nonPayer 0 up to whale 3) and
 * keeps a list of all four tiers in that same ascending order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DRADAFEN
{
	public static class PayingStatusHelper
	{
		public static int GetPayingStatusAsIntForApi(PayingStatus status){
			switch (status)
			{
				case PayingStatus.nonPayer:
					return 0;
				case PayingStatus.regular:
					return 1;
				case PayingStatus.dolphin:
					return 2;
				case PayingStatus.whale:
					return 3;
				default:
					// Any status other than the four cases above, such as an integer cast to the
					// enum, throws instead of returning a code.
					throw new UnityException("Unknown PayingStatus " + status.ToString());
			}
		}


		public static List<PayingStatus> any = new List<PayingStatus>()
		{
			PayingStatus.nonPayer,
			PayingStatus.regular,
			PayingStatus.dolphin,
			PayingStatus.whale
		};
	}
}
