/*
 * Account service that can also retry a share and act on its success.
 */
namespace IxneVia.BL.Interfaces.AccountServices
{
    public interface IShareAccountService : IAccountService
    {
        void ShareRetry(object context);

        void ShareSuccessAction(object context);
    }
}
