using IxneVia.Client.BL.IxneviaStoreAdapters;

namespace IxneVia.Client.BL
{
    public partial class LoginSession
    {
        public IxneviaStoreAdapter IxneviaStoreAdapter { get; private set; }

        partial void createStoreAdapter()
        {
            IxneviaStoreAdapter = new IxneviaStoreAdapter();

            // The adapter follows the process and games managers, which exist once every manager
            // has been created.
            LoginSessionInitialized += (sender, e) => IxneviaStoreAdapter.Initialize();
        }
    }
}
