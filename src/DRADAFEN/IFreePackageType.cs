namespace DRADAFEN
{
    /// <summary>
    /// DailyFree is 0, so an unset field reads as DailyFree.
    /// </summary>
    public enum IFreePackageType
    {
        /// <summary>
        /// The limit of times this free package type is used is set in the CIL
        /// </summary>
        DailyFree,

        /// <summary>
        /// The limit of times this free package type is used is set in the CIL per session
        /// </summary>
        AdsReward
    }
}
