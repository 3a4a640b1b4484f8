using System.Threading;
using Ixnevia.Cef;
using Ixnevia.Cef.Browser;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Cef.Browser.Views.Controls.OSR;
using Xilium.CefGlue;
using Xunit;

namespace IxneVia.Tests.Cef
{
    /// <summary>An off-screen view whose browser is created the way a view creates it (its client included), without its native window; Create returns once its first load is done.</summary>
    internal class TestView : OSRBrowserViewBase
    {
        protected override IWebBrowser CreatePopupWindow(string url, CefPopupFeatures popupFeatures) => null;
        protected override CefClient CreateCefClient() => new IxneviaBasicCefClient(WebBrowser);

        public WebBrowser Web => (WebBrowser)WebBrowser;

        public static WebBrowser Create(string url, TestView view = null)
        {
            view = view ?? new TestView();
            view.StartUrl = url;
            var web = view.Web;
            web.Client = view.CreateCefClient();
            web.Init(url, CefWindowInfo.Create(), new CefBrowserSettings());
            for (int i = 0; i < 1000 && web.Host == null; i++)
                Thread.Sleep(10);
            Assert.NotNull(web.Host);
            // The browser loads its URL on the UI thread after the task that created it: a task
            // posted from one posted after that creation runs once the load is done.
            var loaded = new ManualResetEventSlim();
            CefUtils.RunTaskOnThread(CefThreadId.UI, _ => CefUtils.RunTaskOnThread(CefThreadId.UI, __ => loaded.Set()));
            Assert.True(loaded.Wait(30000));
            return web;
        }
    }
}
