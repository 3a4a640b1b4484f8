using IxneVia.Client.API;

namespace IxneVia.Client.BL.ODKAdapters
{
    /// <summary>
    /// The answer to a package query: the API result, and the add-ins found when it is Success.
    /// </summary>
    public class MarketplaceAddInsResult
    {
        public eAPIResult Result { get; set; }

        public MarketplaceAddInData[] Addins { get; set; }
    }
}
