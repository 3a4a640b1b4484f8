using IxneVia.Client.BL.IxneviaAdapter;

namespace IxneVia.Client.BL
{
    public partial class LoginSession
    {
        public IxneviaService IxneviaService { get; private set; }

        /// <summary>The signed-in account of the service.</summary>
        public IxneviaAccount CurrentUser => IxneviaService?.Model.LoggedInAccount;

        partial void createIxneviaServices()
        {
            IxneviaService = new IxneviaService();
        }
    }
}
