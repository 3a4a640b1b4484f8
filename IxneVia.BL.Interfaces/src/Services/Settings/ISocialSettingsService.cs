/*
 * Per-account-service settings store, generic over any IAccountService: gets the login user, sets
 * auto-login with an optional username, and gets or sets the encrypted access token and password
 * for that service.
 */
using IxneVia.BL.Interfaces.AccountServices;

namespace IxneVia.BL.Interfaces.Services.Settings
{
    public interface ISocialSettingsService
    {
        string GetServiceLoginUser<T>(T service) where T : IAccountService;
        void SetServiceAutoLogin<T>(T service, bool login, string username = null) where T : IAccountService;
        string GetEncryptedAccessToken<T>(T service) where T : IAccountService;
        void SetEncryptedAccessToken<T>(T service, string token) where T : IAccountService;
        string GetEncryptedPassword<T>(T service) where T : IAccountService;
        void SetEncrytedPassword<T>(T service, string password) where T : IAccountService;
    }
}
