using System;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL;
using Xunit;
using static IxneVia.Tests.BL.SessionQueues;

namespace IxneVia.Tests.BL.Social
{
    /// <summary>J48 and J63: the session's VKontakte service signs in through the auth window the BL asks the client to open.</summary>
    public class VKontakteTests
    {
        [Fact]
        public void SignIn_OpensTheAuthWindow_AndTheTokenOfItsRedirectConnectsTheUser()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var vk = LoginSession.Instance.vKontakteService;
            OpenBrowserWindowEventArgs window = null;
            EventHandler<OpenBrowserWindowEventArgs> open = (s, e) => window = e;
            LoginSession.Instance.WindowsManagerBL.OpenAuthorizationWindow += open;
            try
            {
                OnSync(vk.Actions, () => vk.AuthorizeVKontakteAccount());
            }
            finally
            {
                LoginSession.Instance.WindowsManagerBL.OpenAuthorizationWindow -= open;
            }
            Assert.StartsWith("https://api.vk.com/oauth/authorize?", window.Url);
            Assert.Equal("VKontakteAuthorization", window.WindowID);

            OnSync(vk.Actions, () => window.BrowserWindowUrlChangedCallback(new Uri("https://api.vk.com/blank.html#error=access_denied")));
            Assert.NotEqual(eCSConnectionStatus.Connected, OnSync(vk.Actions, () => vk.Model.ConnectionStatus));

            OnSync(vk.Actions, () => window.BrowserWindowUrlChangedCallback(new Uri("https://api.vk.com/blank.html#access_token=t0k&expires_in=0&user_id=42")));
            Assert.Equal(eCSConnectionStatus.Connected, OnSync(vk.Actions, () => vk.Model.ConnectionStatus));
            Assert.Equal("42", OnSync(vk.Actions, () => vk.Model.LoggedInUser.AccountID));
        }
    }
}
