namespace IxneVia.Client.API
{
    /// <summary>
    /// State of the client's web API that its users check without holding the service.
    /// </summary>
    public partial class IxneviaAPI
    {
        /// <summary>Set when the client starts shutting down: no new requests or windows are made.</summary>
        public static bool IsIxneviaShuttingDown { get; set; }
    }
}
