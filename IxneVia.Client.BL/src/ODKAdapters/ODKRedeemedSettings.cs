/*
 * Plain holder of an app ID, its authorization key and the user who redeemed it.
 */
namespace IxneVia.Client.BL.ODKAdapters
{
    public class ODKRedeemedSettings
    {
        public string AppID { get; set; }
        public string AuthorizationKey { get; set; }
        public string RedeemedByUser { get; set; }
    }
}
