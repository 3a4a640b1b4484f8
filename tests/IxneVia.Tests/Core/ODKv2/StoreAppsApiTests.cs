using System;
using Ixnevia.Extensions;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.Service;
using IxneVia.Client.BL;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.Core.ODKv2.Store;
using IxneVia.Tests.Cef;
using Xunit;

namespace IxneVia.Tests.Core.ODKv2
{
    /// <summary>The store page asks its apps API for one installed app by its id.</summary>
    [Collection("CefRuntime")]
    public class StoreAppsApiTests
    {
        private class Callback : ODKv2API.JSFunctionDescriptor
        {
            public object Result;

            public Callback() : base(3) { }

            public override void Invoke(params object[] i_Args)
            {
                Result = i_Args[0];
            }
        }

        private static object field(object i_Result, string i_Name) => i_Result.GetType().GetProperty(i_Name).GetValue(i_Result);

        [Fact]
        public void ThePageGetsAnInstalledAppByItsId_AndAnErrorForAnUnknownOne()
        {
            Assert.True(LoginSession.Instance.Initialize());
            string uid = "storeapp" + Guid.NewGuid().ToString("N");
            var app = new ExtensionData
            {
                UID = uid,
                Type = ExtensionType.Application,
                IsEnabled = true,
                BasicMetadata = new ExtensionBasicMetadata { Name = uid, Version = new Version(1, 0) },
                Metadata = new ExtensionMetadata { Name = uid, Version = new Version(1, 0) },
            };
            LoginSession.Instance.ExtensionDataManager.LoadExtension(app, true);
            app.InstallState = eInstallState.Installed;
            var apps = new IxneviaStoreAppsApi(TestView.Create("ixnevia-extension://store/index.html"), null, null);
            var found = new Callback();
            var missing = new Callback();

            apps.getLocalApp(uid, found);
            apps.getLocalApp("no-such-app", missing);

            Assert.Equal("success", field(found.Result, "message"));
            Assert.Equal(uid, ((LocalAppData)field(found.Result, "app")).UID);
            Assert.Equal("error", field(missing.Result, "message"));
        }
    }
}
