namespace IxneVia.Client.BL.Framework.Settings
{
    /// <summary>
    /// The matching status of a single query+host pair
    /// </summary>
    public enum eQueryMatchResult : int
    {
        /// <summary>
        /// Values rank matches, so a higher value means a stronger match; NotFound is the lowest.
        /// </summary>
        NotFound = 0x0,

        HostBeginsWith = 0x5,

        HostContains = 0x4,

        QueryBeginsWith = 0x3,

        QueryContains = 0x2,

        TitleContains = 0x1,
    }
}
