/*
 * Pairs a flag saying whether magic may be used with a probability value.
 */
namespace AlraVex
{
	public struct MagicUsage
	{
		public bool CanUse {
			get;
			set;
		}

		public int Probability {
			get;
			set;
		}
	}
}
