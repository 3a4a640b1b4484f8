/*
 * Login requests; login, logout and notifyActiveLoginSession default callbackId to 0 when it is
 * omitted.
 */
namespace IxneVia.BL.Interfaces.Service
{
    public interface IDockLoginAPI
    {
        void getCurrentUser(long callbackId);
        void getLastLoggedInUserId(long callbackId);

        void login(string username, string password, long callbackId = 0);
        void logout(long callbackId = 0);
        /// <summary>
        /// Passes an already encrypted password and a token, not a plain password as login does.
        /// </summary>
        void notifyActiveLoginSession(string login, string username, string encryptedPassword, string token, long callbackId = 0);

        void openProfileEditor();
    }
}
