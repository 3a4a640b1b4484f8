using System;
using IxneVia.Client.BL.IxneviaAdapter;

namespace IxneVia.Client.BL
{
    public partial class LoginSession
    {
        public IxneviaService IxneviaService { get; private set; }

        public IxneviaTracking IxneviaTracking { get; private set; }

        partial void createIxneviaServices()
        {
            IxneviaService = new IxneviaService();
            IxneviaTracking = new IxneviaTracking(IxneviaService);

            // Tracking follows the games manager, which exists once every manager has been created.
            LoginSessionInitialized += (sender, e) => IxneviaTracking.Initialize();
        }
    }
}
