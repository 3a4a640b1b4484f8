namespace IxneVia.Client.Core.Managers
{
    /// <summary>
    /// The store-to-dock pipe service part of the application center: the store talks to the
    /// client through it.
    /// </summary>
    public partial class AppCenter
    {
        /// <summary>
        /// The pipe service the store calls the client through.
        /// </summary>
        public DockStoreApiService DockStoreApiService { get; private set; }

        partial void startStoreApiService()
        {
            DockStoreApiService = new DockStoreApiService();
            DockStoreApiService.Initialize();
        }
    }
}
