namespace Jalbelio.Framework.MHRandom
{
	/// <summary>
	/// Seeded Mersenne Twister (MT19937): the same seed always gives the same sequence, on every
	/// platform, apart from UnityEngine.Random's shared state.
	/// </summary>
	public class MHRandom
	{
		private const int N = 624;
		private const int M = 397;
		private const uint MatrixA = 0x9908b0dfU;
		private const uint UpperMask = 0x80000000U;
		private const uint LowerMask = 0x7fffffffU;

		private readonly uint[] mt = new uint[N];
		private int mti;

		public MHRandom(int seed)
		{
			mt[0] = (uint)seed;
			for (mti = 1; mti < N; mti++)
			{
				mt[mti] = 1812433253U * (mt[mti - 1] ^ (mt[mti - 1] >> 30)) + (uint)mti;
			}
		}

		/// <summary>
		/// A number from min to max, both included; min when max is not above it.
		/// </summary>
		public int Range(int min, int max)
		{
			if (max <= min)
			{
				return min;
			}
			ulong span = (ulong)((long)max - min + 1);
			return (int)(min + (long)((NextUInt() * span) >> 32));
		}

		/// <summary>
		/// A number from 0 (included) to 1 (excluded).
		/// </summary>
		internal double NextDouble()
		{
			return NextUInt() / 4294967296.0;
		}

		internal uint NextUInt()
		{
			uint y;
			if (mti >= N)
			{
				int kk;
				for (kk = 0; kk < N - M; kk++)
				{
					y = (mt[kk] & UpperMask) | (mt[kk + 1] & LowerMask);
					mt[kk] = mt[kk + M] ^ (y >> 1) ^ ((y & 1U) != 0 ? MatrixA : 0U);
				}
				for (; kk < N - 1; kk++)
				{
					y = (mt[kk] & UpperMask) | (mt[kk + 1] & LowerMask);
					mt[kk] = mt[kk + (M - N)] ^ (y >> 1) ^ ((y & 1U) != 0 ? MatrixA : 0U);
				}
				y = (mt[N - 1] & UpperMask) | (mt[0] & LowerMask);
				mt[N - 1] = mt[M - 1] ^ (y >> 1) ^ ((y & 1U) != 0 ? MatrixA : 0U);
				mti = 0;
			}
			y = mt[mti++];
			y ^= y >> 11;
			y ^= (y << 7) & 0x9d2c5680U;
			y ^= (y << 15) & 0xefc60000U;
			y ^= y >> 18;
			return y;
		}
	}
}
