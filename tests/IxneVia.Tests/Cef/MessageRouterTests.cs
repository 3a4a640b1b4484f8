using System;
using System.Linq;
using System.Threading;
using Ixnevia.Cef.API;
using Ixnevia.Cef.Browser;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Cef.Common.Protocol;
using Xilium.CefGlue;
using Xunit;

namespace IxneVia.Tests.Cef
{
    // A page's call to a native function comes in from the renderer, is decoded and queued,
    // reaches the view's listeners, and the callback's result goes back to the renderer.
    [Collection("CefRuntime")]
    public class MessageRouterTests
    {
        private static CefProcessMessage FunctionCall(string url, string objectName, string function, CefListValue args, string callbackId = "")
        {
            var message = MessagesFactory.CreateRendererMessage(RendererMessage.FunctionCallback);
            var list = message.Arguments;
            list.SetBool(0, true);
            list.SetString(1, new Uri(url).Host);
            list.SetString(2, "");
            list.SetString(3, url);
            list.SetString(4, objectName);
            list.SetString(5, function);
            list.SetList(6, args);
            list.SetString(7, callbackId);
            return message;
        }

        [Fact]
        public void APageCallReachesTheViewAndItsCallbackAnswersTheRenderer()
        {
            const string url = "ixnevia-extension://appid/index.html";
            var web = TestView.Create(url);
            var client = new IxneviaBasicCefClient(web);
            var browser = web.Host.GetBrowser();

            JavascriptCallbackInfo received = null;
            var called = new ManualResetEventSlim();
            web.OnRunJavascriptCallback += info =>
            {
                received = info;
                info.Handled = true;
                called.Set();
            };

            var args = CefListValue.Create();
            args.SetString(0, "S_hello");
            args.SetInt(1, 5);
            args.SetString(2, "F_7");
            args.SetString(3, "untagged");
            Assert.True(client.ReceiveProcessMessage(browser, browser.GetMainFrame(), CefProcessId.Renderer,
                FunctionCall(url, "ixnevia.utils", "getText", args)));

            Assert.True(called.Wait(10000));
            Assert.Equal("ixnevia.utils", received.ObjectName);
            Assert.Equal("getText", received.FunctionName);
            Assert.Equal("hello", received.Parameters[0]);
            Assert.Equal(5, received.Parameters[1]);
            Assert.Null(received.Parameters[3]);
            var callback = Assert.IsType<OWCefFunctionDescriptor>(received.Parameters[2]);
            Assert.Equal(7, callback.ID);

            callback.Invoke("done", 3);

            var reply = browser.SentMessages.Last();
            Assert.Equal(((int)BrowserMessage.FunctionCallbackResult).ToString(), reply.Name);
            Assert.Equal(7, reply.Arguments.GetInt(0));
            Assert.Equal("S_done", reply.Arguments.GetList(1).GetString(0));
            Assert.Equal(3, reply.Arguments.GetList(1).GetInt(1));
            Assert.False(reply.Arguments.GetBool(2));
        }

        [Fact]
        public void CallsToAnExcludedApiAreRefusedWithoutReachingTheView()
        {
            const string url = "ixnevia-extension://appid2/index.html";
            var web = TestView.Create(url);
            web.ExcludedApis = new System.Collections.Generic.List<string> { "ixnevia.internal" };
            var client = new IxneviaBasicCefClient(web);
            var browser = web.Host.GetBrowser();
            bool reached = false;
            web.OnRunJavascriptCallback += info => reached = true;

            client.ReceiveProcessMessage(browser, browser.GetMainFrame(), CefProcessId.Renderer,
                FunctionCall(url, "ixnevia.internal", "secret", CefListValue.Create()));
            Thread.Sleep(200);

            Assert.False(reached);
            Assert.Equal("console.error('Failed to execute ixnevia.internal.secret: Function is not available.')", browser.GetMainFrame().LastScript);
        }

        [Fact]
        public void ListenerChangesNameTheEventAndItsNamespaceAndNamesWithoutOneAreIgnored()
        {
            const string url = "ixnevia-extension://listen/index.html";
            var web = TestView.Create(url);
            var client = new IxneviaBasicCefClient(web);
            var browser = web.Host.GetBrowser();
            var added = new System.Collections.Generic.List<JavascriptCallbackInfo>();
            bool removed = false;
            web.OnEventListenerAdded += info => added.Add(info);
            web.OnEventListenerRemoved += info => removed = true;

            foreach (var name in new[] { "ixnevia.games.onGameInfoUpdated", "noNamespace" })
            {
                var message = MessagesFactory.CreateRendererMessage(RendererMessage.ListenerAdded);
                message.Arguments.SetString(0, name);
                message.Arguments.SetString(1, "");
                message.Arguments.SetString(2, "");
                client.ReceiveProcessMessage(browser, browser.GetMainFrame(), CefProcessId.Renderer, message);
            }

            var info = Assert.Single(added);
            Assert.Equal("ixnevia.games", info.ObjectName);
            Assert.Equal("onGameInfoUpdated", info.FunctionName);
            Assert.False(removed);
        }

        [Fact]
        public void ArgumentsAreSentByTypeWithStringsAndObjectsTagged()
        {
            var list = OWCefFunctionDescriptor.ConvertToCefListValue(new object[] { "x", 1, 2.5, true, null, new[] { 1, 2 }, new { a = 1 } });

            Assert.Equal("S_x", list.GetString(0));
            Assert.Equal(1, list.GetInt(1));
            Assert.Equal(2.5, list.GetDouble(2));
            Assert.True(list.GetBool(3));
            Assert.Equal(CefValueType.Null, list.GetValueType(4));
            Assert.Equal("2", list.GetList(5).GetString(1));
            Assert.Equal("O_{\"a\":1}", list.GetString(6));
        }
    }
}
