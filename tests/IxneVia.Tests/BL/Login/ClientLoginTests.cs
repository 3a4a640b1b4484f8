using System;
using System.Text;
using System.Threading;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Managers.Login;
using IxneVia.Client.BL.Managers.Login.Ixnevia;
using Xunit;
using static IxneVia.Tests.BL.SessionQueues;

namespace IxneVia.Tests.BL.Login
{
    /// <summary>The session's client login refuses what cannot sign in and falls back offline.</summary>
    public class ClientLoginTests
    {
        private static string part(string i_Json) =>
            Convert.ToBase64String(Encoding.UTF8.GetBytes(i_Json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        private static T answer<T>(Action<Action<T>> i_Call) where T : class
        {
            T result = null;
            var done = new ManualResetEventSlim();
            i_Call(r => { result = r; done.Set(); });
            Assert.True(done.Wait(20000));
            return result;
        }

        [Fact]
        public void LoginTheAccountsServiceDoesNotAnswer_AndTokensThatAreExpiredOrNoTokens_LeaveTheUserOffline()
        {
            Assert.True(LoginSession.Instance.Initialize());
            LoginService login = LoginSession.Instance.NewLoginService;

            IxneviaLoginResult result = answer<IxneviaLoginResult>(cb => login.PerformIxneviaLogin("player", "secret", null, cb));
            Assert.False(result.Success);
            Assert.Equal(eIxneviaLoginError.AccountsServiceUnresponsive, result.ErrorCode);
            Assert.True(WaitFor(() => login.ConnectionStatus == eCSConnectionStatus.offline));

            string expired = part("{\"alg\":\"RS256\"}") + "." + part("{\"id\":\"player\",\"iat\":86400,\"exp\":90000}") + ".sig";
            Assert.Null(answer<IxneviaUserProfile>(cb => login.SetToken(expired, cb)));
            Assert.Null(answer<IxneviaUserProfile>(cb => login.SetToken("not a token", cb)));
            Assert.True(WaitFor(() => login.ConnectionStatus == eCSConnectionStatus.offline));
        }
    }
}
