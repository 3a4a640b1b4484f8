using IxneVia.Client.BL.IxneviaAdapter;

namespace IxneVia.Client.BL
{
    public partial class LoginSession
    {
        public IxneviaTracking IxneviaTracking { get; private set; }

        partial void createTracking()
        {
            IxneviaTracking = new IxneviaTracking(IxneviaService);

            // Tracking follows the games manager, which exists once every manager has been created.
            LoginSessionInitialized += (sender, e) => IxneviaTracking.Initialize();
        }
    }
}
