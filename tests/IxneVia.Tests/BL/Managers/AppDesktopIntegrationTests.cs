using System;
using System.IO;
using System.Threading;
using Ixnevia.Extensions;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.ODKAdapters;
using Microsoft.Win32;
using Xunit;

namespace IxneVia.Tests.BL.Managers
{
    /// <summary>An enabled app gets its entry in the installed programs, and loses it when disabled.</summary>
    public class AppDesktopIntegrationTests
    {
        private static bool waitFor(Func<bool> i_Condition)
        {
            for (int i = 0; i < 400 && !i_Condition(); i++)
            {
                Thread.Sleep(50);
            }
            return i_Condition();
        }

        [Fact]
        public void EnablingAnAppAddsItsUninstallEntryAndDisablingRemovesIt()
        {
            Assert.True(LoginSession.Instance.Initialize());
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "icon.ico"), new byte[] { 0 });
            string uid = "desk" + Guid.NewGuid().ToString("N");
            var app = new ExtensionData
            {
                UID = uid,
                Type = ExtensionType.App,
                IsEnabled = true,
                BasicMetadata = new ExtensionBasicMetadata { Name = "Desk App", Version = new Version(1, 2) },
                Metadata = new ExtensionMetadata { Name = "Desk App", Version = new Version(1, 2), LauncherIcon = new IxneVia.BL.Interfaces.DataStructures.Pair<string, string> { A = folder, B = "icon.ico" } },
            };
            var data = LoginSession.Instance.ExtensionDataManager;

            data.NotifyExtensionEnabled(app, true);
            // The key is made before its values are written, so the wait is for its last value.
            Assert.True(waitFor(() => AppUninstallHelper.AppHasUninsallerKey(uid) && Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Uninstall\Ixnevia_" + uid, "NoRepair", null) != null));
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\Ixnevia_" + uid))
            {
                Assert.Equal("Desk App", key.GetValue("DisplayName"));
                Assert.Equal("1.2", key.GetValue("DisplayVersion"));
            }

            app.IsEnabled = false;
            data.NotifyExtensionEnabled(app, false);
            Assert.True(waitFor(() => !AppUninstallHelper.AppHasUninsallerKey(uid)));
        }
    }
}
