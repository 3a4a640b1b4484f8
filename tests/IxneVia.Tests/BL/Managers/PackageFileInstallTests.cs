using System;
using System.IO;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework.Settings;
using Xunit;

namespace IxneVia.Tests.BL.Managers
{
    /// <summary>An app package installed from a file (the command line's install) is enabled and kept in the installed apps.</summary>
    public class PackageFileInstallTests
    {
        [Fact]
        public void APackageFileWhoseManifestSaysNothingOfEnablingIsInstalledEnabled()
        {
            Assert.True(LoginSession.Instance.Initialize());
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string package = Path.Combine(folder, "app.opk");
            using (var zip = new Ionic.Zip.ZipFile())
            {
                zip.AddEntry("manifest.json", "{\"manifest_version\":1,\"type\":\"ContentProvider\",\"data\":{},\"meta\":{\"name\":\"Content " + Guid.NewGuid().ToString("N") +
                    "\",\"author\":\"tests\",\"version\":\"1.0.0\",\"minimum-ixnevia-version\":\"0.1\"}}");
                zip.Save(package);
            }
            try
            {
                Assert.True(LoginSession.Instance.ExtensionDataManager.InstallAndRegisterExtension(package, false, out string uid));
                Assert.True(LoginSession.Instance.ExtensionDataManager.GetExtension(uid).IsEnabled);
                Assert.Contains(SettingsBL.StaticODK.InstalledExtensions.Value, app => app.UID == uid);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ALegacyAddInIdWithNoReplacementFindsNoApp()
        {
            Assert.True(LoginSession.Instance.Initialize());

            Assert.Null(LoginSession.Instance.ExtensionDataManager.GetExtension("OW_WP_WTFast"));
        }
    }
}
