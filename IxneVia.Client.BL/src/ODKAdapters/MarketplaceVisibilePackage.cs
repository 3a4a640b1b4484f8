/*
 * Pairs a marketplace package with how it is shown, namely whether its large image is displayed.
 */
namespace IxneVia.Client.BL.ODKAdapters
{
    public class MarketplaceVisibilePackage
    {
        public MarketplacePackage Package { get; set; }
        public MarketplaceViewInfo ViewInfo { get; set; }
    }

    public class MarketplaceViewInfo
    {
        public bool ShouldDisplayLargeImage { get; set; }
    }
}
