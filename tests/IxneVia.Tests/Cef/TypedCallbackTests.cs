using System.Linq;
using IxneVia.BL.Interfaces.ODKv2;
using Ixnevia.Cef.API;
using Ixnevia.Cef.Browser;
using Ixnevia.Cef.Common.Protocol;
using Newtonsoft.Json.Linq;
using ODKv2API;
using Xunit;

namespace IxneVia.Tests.Cef
{
    // A typed page callback stands where native code takes an untyped one (a share's result
    // handed on as IShareResultCallback, an error built as a plain dictionary); the renderer still
    // gets the one typed result it waits for.
    [Collection("CefRuntime")]
    public class TypedCallbackTests
    {
        private static JObject SentResult(Xilium.CefGlue.CefBrowser browser, int id)
        {
            var reply = browser.SentMessages.Last();
            Assert.Equal(((int)BrowserMessage.FunctionCallbackResult).ToString(), reply.Name);
            Assert.Equal(id, reply.Arguments.GetInt(0));
            var json = reply.Arguments.GetList(1).GetString(0);
            Assert.StartsWith("O_", json);
            return JObject.Parse(json.Substring(2));
        }

        [Fact]
        public void AnUntypedCallReachesTheRendererAsTheTypedResult()
        {
            var web = TestView.Create("ixnevia-extension://share/index.html");
            var client = new IxneviaBasicCefClient(web);
            var browser = web.Host.GetBrowser();
            JSFunctionDescriptor callback = new OWCefFunctionDescriptor<SocialShareResult>(client, 4, browser.Identifier, browser.GetMainFrame().Identifier);

            IShareResultCallback shared = new SocialShareResult { Success = true, Url = "https://example.test/v/1" };
            callback.Invoke(shared);
            var result = SentResult(browser, 4);
            Assert.True(result.Value<bool>("success"));
            Assert.Equal("https://example.test/v/1", result.Value<string>("url"));

            callback.Invoke(JSFunctionDescriptor.CreateBackwardsCompatibleErrorResponse("service disabled"));
            result = SentResult(browser, 4);
            Assert.False(result.Value<bool>("success"));
            Assert.Equal("service disabled", result.Value<string>("error"));
            Assert.Null(result["reason"]);
        }
    }
}
