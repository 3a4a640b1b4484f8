using System;
using System.Linq;
using Ixnevia.Extensions;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.Service;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.Core.ODKv2.Store.Handlers;
using Xunit;

namespace IxneVia.Tests.Store
{
    /// <summary>The store page's list of installed apps holds only the apps the store shows.</summary>
    public class StoreLocalAppsTests
    {
        private class Callback : ODKv2API.JSFunctionDescriptor
        {
            public object[] Args;

            public Callback() : base(1) { }

            public override void Invoke(params object[] i_Args)
            {
                Args = i_Args;
            }
        }

        private static ExtensionData load(ExtensionType i_Type, eInstallState i_State)
        {
            string uid = "store" + Guid.NewGuid().ToString("N");
            var app = new ExtensionData
            {
                UID = uid,
                Type = i_Type,
                IsEnabled = true,
                BasicMetadata = new ExtensionBasicMetadata { Name = uid, Version = new Version(1, 0) },
                Metadata = new ExtensionMetadata { Name = uid, Version = new Version(1, 0) },
            };
            LoginSession.Instance.ExtensionDataManager.LoadExtension(app, true);
            app.InstallState = i_State;
            return app;
        }

        [Fact]
        public void TheStoreListsInstalledApplicationsButNotOtherKindsOrHiddenOnes()
        {
            Assert.True(LoginSession.Instance.Initialize());
            ExtensionData shown = load(ExtensionType.Application, eInstallState.Installed);
            ExtensionData otherKind = load(ExtensionType.App, eInstallState.Installed);
            ExtensionData hidden = load(ExtensionType.Software, eInstallState.Hidden);
            var callback = new Callback();

            StoreApiLocalAppsHandler.getLocalAppsAsync(new StoreApiLocalAppsHandler.CallData { appType = AppType.RS, callback = callback });

            string[] listed = AppsManager.Instance.GetLocalAppsData().Select(app => app.UID).ToArray();
            Assert.Contains(shown.UID, listed);
            Assert.DoesNotContain(otherKind.UID, listed);
            Assert.DoesNotContain(hidden.UID, listed);
            Assert.Equal("success", callback.Args[0].GetType().GetProperty("message").GetValue(callback.Args[0]));
        }
    }
}
