namespace GoogleMobileAds.Api
{
    /// <summary>
    /// Gender enum.
    /// </summary>
    public enum Gender
    {
        Unknown,
        Male,
        Female,
    }

    /// <summary>
    /// Determines placement of a banner ad.
    /// </summary>
    public enum AdPosition
    {
        /// <summary>
        /// Explicit values keep the numbers fixed if members are reordered.
        /// </summary>
        Top = 0,
        Bottom = 1
    }
}
