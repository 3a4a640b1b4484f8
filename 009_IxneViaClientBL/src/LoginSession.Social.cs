using IxneVia.Client.BL.IxneviaAdapter;

namespace IxneVia.Client.BL
{
    /// <summary>
    /// The social-network and framework services of the session: the product's web service and
    /// what is built on it.
    /// </summary>
    public partial class LoginSession
    {
        public IxneviaService IxneviaService { get; private set; }

        partial void CreateSocialAndFrameworkServices()
        {
            IxneviaService = new IxneviaService();
        }
    }
}
