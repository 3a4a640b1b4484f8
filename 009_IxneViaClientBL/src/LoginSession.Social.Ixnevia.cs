using IxneVia.Client.BL.IxneviaAdapter;

namespace IxneVia.Client.BL
{
    public partial class LoginSession
    {
        public IxneviaService IxneviaService { get; private set; }

        partial void createIxneviaServices()
        {
            IxneviaService = new IxneviaService();
        }
    }
}
