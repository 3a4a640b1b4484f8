using System;
using Ixnevia.Cef.Browser;
using Ixnevia.Cef.Common;
using Xilium.CefGlue;
using Xunit;

namespace IxneVia.Tests.Cef
{
    // The browser app sets up the process switches and the custom schemes when CEF starts.
    // CefRuntime is process-wide: tests that start it share this collection so they never overlap.
    [Collection("CefRuntime")]
    public class CefStartTests
    {
        [Fact]
        public void StartingCefRegistersTheCustomSchemesAndTheSwitches()
        {
            CefRuntime.Load();
            var app = new IxneviaBrowserCefApp(new[] { "--lang=de", "--no-sandbox=1", "-silent", "plain" }) { RemotePort = 9222 };
            CefRuntime.Initialize(new CefMainArgs(new string[0]), new CefSettings(), app, IntPtr.Zero);
            try
            {
                var schemes = CefRuntime.SchemeRegistrar.Schemes;
                Assert.True(schemes["ixnevia"].HasFlag(CefSchemeOptions.Local));
                Assert.False(schemes["ixnevia-extension"].HasFlag(CefSchemeOptions.Local));
                Assert.True(schemes["ixnevia-extension"].HasFlag(CefSchemeOptions.Secure | CefSchemeOptions.CorsEnabled | CefSchemeOptions.FetchEnabled));
                Assert.Equal(CefSchemeOptions.Standard, schemes["folder"]);

                var commandLine = CefRuntime.CommandLine;
                Assert.True(commandLine.HasSwitch("off-screen-rendering-enabled"));
                Assert.Equal("9222", commandLine.GetSwitchValue("remote-debugging-port"));
                Assert.Equal("de", commandLine.GetSwitchValue("lang"));
                Assert.Equal("", commandLine.GetSwitchValue("no-sandbox"));
                Assert.Equal(new[] { "-silent" }, commandLine.GetArguments());
            }
            finally
            {
                CefRuntime.Shutdown();
            }
        }

        private class ProcessHandlerProbe : IxneviaCefBrowserProcessHandler
        {
            public void Launch(CefCommandLine commandLine) => OnBeforeChildProcessLaunch(commandLine);
        }

        [Fact]
        public void ARendererLaunchedForAnAppIsTaggedWithTheAppOnlyOnce()
        {
            var handler = new ProcessHandlerProbe { ExtraParameters = new[] { "--lang=de" } };
            var renderer = CefCommandLine.Create();
            renderer.AppendSwitch("type", "renderer");
            var second = CefCommandLine.Create();
            second.AppendSwitch("type", "renderer");

            using (new BrowserProcesURLTracker("ixnevia-extension://appuid/index.html", "My App"))
            {
                handler.Launch(renderer);
                handler.Launch(second);
            }

            Assert.Equal("My App", renderer.GetSwitchValue("owapp"));
            Assert.Equal("appuid", renderer.GetSwitchValue("uid"));
            Assert.Equal("de", renderer.GetSwitchValue("lang"));
            Assert.Equal(System.Diagnostics.Process.GetCurrentProcess().Id.ToString(), renderer.GetSwitchValue("ow-process-id"));
            Assert.False(second.HasSwitch("owapp"));
            Assert.False(second.HasSwitch("uid"));
        }

        [Fact]
        public void ExtraParametersNeverOverrideSwitchesOrRepeatArguments()
        {
            var commandLine = CefCommandLine.Create();
            commandLine.AppendSwitch("lang", "en");
            commandLine.AppendArgument("-a");

            IxneviaCefApp.ApplyCefChildCommandLineParameters(commandLine, new[] { "--lang=fr", "--x=1=2", "--flag", "-a", "-b", "--flag" });

            Assert.Equal("en", commandLine.GetSwitchValue("lang"));
            Assert.False(commandLine.HasSwitch("x"));
            Assert.True(commandLine.HasSwitch("flag"));
            Assert.Equal(new[] { "-a", "-b" }, commandLine.GetArguments());
        }
    }
}
