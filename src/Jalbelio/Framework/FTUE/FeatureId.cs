namespace Jalbelio.Framework.FTUE
{
	/// <summary>
	/// FTUE progress keys of features (IFtueStorage.GetStepFor).
	/// </summary>
	public static class FeatureId
	{
		public const string Basement = "basement";
	}
}
