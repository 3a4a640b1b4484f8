namespace IxneVia.Client.API
{
    /// <summary>
    /// Outcome of a web API call (OK is the older name of Success).
    /// </summary>
    public enum eAPIResult
    {
        Success = 0,
        OK = Success,
        Unsuccessful,
        InternalError
    }

    /// <summary>
    /// The kinds of files a package offers, by their names in the package data.
    /// </summary>
    public enum ePackageFileType
    {
        Content,
        IngameContent,
        App,
        AppPackageFile,
        Extension,
        opk,
        AppImage,
        AppSmallImage,
        AppLargeImage,
        SmallImage,
        LargeImage,
        RegularIcon,
        MouseOverIcon,
        WindowIcon,
        WindowIcon2
    }

    /// <summary>
    /// Whether a package version may be offered.
    /// </summary>
    public enum eVersionStatus
    {
        Enabled,
        Disabled
    }

    public enum ePromotionsCampaignStatus
    {
        Active,
        Closed
    }
}
