namespace Jalbelio.Framework.MHRandom
{
	/// <summary>
	/// One seeded draw: the same seed always gives the same value.
	/// </summary>
	public static class RandomUtils
	{
		/// <summary>
		/// A number from min (included) to max (excluded), as UnityEngine.Random.Range gives.
		/// </summary>
		public static int Range(int min, int max, int seed)
		{
			return new MHRandom(seed).Range(min, max - 1);
		}

		/// <summary>
		/// A number from min to max.
		/// </summary>
		public static float Range(float min, float max, int seed)
		{
			return min + (float)new MHRandom(seed).NextDouble() * (max - min);
		}
	}
}
