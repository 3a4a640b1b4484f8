/*
 * Read-only view of login state, username and token, plus a log event.
 */
namespace Ixnevia.Login
{
    public interface ILoginService
    {
        bool LoggedIn { get; }
        string Username { get; }
        string EncodedToken { get; }
        event System.Action<string> LogActionPerformed;
    }
}
