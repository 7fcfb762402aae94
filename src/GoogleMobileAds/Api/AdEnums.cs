namespace GoogleMobileAds.Api
{
    /// <summary>
    /// Represents a native ad template.
    /// </summary>
    public enum NativeAdType
    {
        /// <summary>
        /// A native ad format defined by the developer.
        /// </summary>
        CustomTemplate,
    }

    /// <summary>
    /// Represents the  custom target gender for an ad request.
    /// </summary>
    public enum Gender
    {
        /// <summary>Default Gender value.</summary>
        Unknown = 0,

        /// <summary>Male Gender.</summary>
        Male = 1,

        /// <summary>Female Gender.</summary>
        Female = 2,
    }
}
