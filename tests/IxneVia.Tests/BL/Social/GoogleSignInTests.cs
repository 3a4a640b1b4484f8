using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL;
using Xunit;
using static IxneVia.Tests.BL.SessionQueues;

namespace IxneVia.Tests.BL.Social
{
    /// <summary>
    /// J48: the session's Google service signs in through the GData client login, which the
    /// GDataClientLoginUrl setting (App.config) points at a server on this machine.
    /// </summary>
    [Collection("Social web APIs")]
    public class GoogleSignInTests
    {
        [Fact]
        public void ClientLogin_TheAnsweredTokenConnectsTheUser()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var google = LoginSession.Instance.GoogleService;
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:47391/accounts/");
                listener.Start();
                new Thread(() =>
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext context;
                        try { context = listener.GetContext(); } catch (HttpListenerException) { return; }
                        string form = new StreamReader(context.Request.InputStream).ReadToEnd();
                        bool known = form.Contains("Email=player%40example.com") && form.Contains("Passwd=secret");
                        context.Response.StatusCode = known ? 200 : 403;
                        context.Response.KeepAlive = false;
                        byte[] body = Encoding.UTF8.GetBytes(known ? "SID=s1\nAuth=t0k\n" : "Error=BadAuthentication\n");
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }) { IsBackground = true }.Start();
                eGoogleServiceState state() => OnSync(google.Actions, () => google.GoogleModel.State);

                OnSync(google.Actions, () => google.AuthorizeClientLogin("player@example.com", "secret"));
                Assert.True(WaitFor(() => state() == eGoogleServiceState.ConnectionEstablished));
                Assert.Equal(eCSConnectionStatus.Connected, OnSync(google.Actions, () => google.Model.ConnectionStatus));
                Assert.Equal("player@example.com", OnSync(google.Actions, () => google.Model.LoggedInUser.AccountID));
            }
        }
    }
}
