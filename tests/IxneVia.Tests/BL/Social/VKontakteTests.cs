using System;
using System.IO;
using System.Threading.Tasks;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL;
using IxneVia.Client.BL.ObjectModel;
using Xunit;
using static IxneVia.Tests.BL.SessionQueues;

namespace IxneVia.Tests.BL.Social
{
    /// <summary>The session's VKontakte service signs in through the auth window the BL asks the client to open.</summary>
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

        [Fact]
        public async Task AScreenshotUploadWhoseFileIsGone_StillCallsBack_WithNoResponse()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var capture = new SCapture(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png"));
            var answered = new TaskCompletionSource<string>();

            LoginSession.Instance.UploadManager.UploadImageAsync(capture, "http://127.0.0.1:9/upload", null,
                (response, state, network) => answered.TrySetResult(response), eSocialNetwork.VK, "photo", null, null, null);

            Assert.Same(answered.Task, await Task.WhenAny(answered.Task, Task.Delay(20000)));
            Assert.Equal(string.Empty, await answered.Task);
        }
    }
}
