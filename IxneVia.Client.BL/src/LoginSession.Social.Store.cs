using IxneVia.BL.Interfaces.Settings.Extensions;
using IxneVia.Client.BL.IxneviaStoreAdapters;

namespace IxneVia.Client.BL
{
    public partial class LoginSession
    {
        public IxneviaStoreAdapter IxneviaStoreAdapter { get; private set; }

        /// <summary>The user's e-mail hashes the web store handed in with an app's install link; null until it does.</summary>
        public EmailHashes WebStoreEmailHashes { get; private set; }

        public void SetWebStoreEmailHashes(EmailHashes i_EmailHashes)
        {
            WebStoreEmailHashes = i_EmailHashes;
        }

        partial void createStoreAdapter()
        {
            IxneviaStoreAdapter = new IxneviaStoreAdapter();

            // The adapter follows the process and games managers, which exist once every manager
            // has been created.
            LoginSessionInitialized += (sender, e) => IxneviaStoreAdapter.Initialize();
        }
    }
}
