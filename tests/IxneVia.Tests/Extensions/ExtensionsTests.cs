using System;
using System.IO;
using Ixnevia.Extensions;
using Ixnevia.Extensions.ResourceProvider;
using Ixnevia.Extensions.Validation;
using IxneVia.Client.CommonUtils.Features;
using Xunit;

namespace IxneVia.Tests.Extensions
{
    public class ExtensionsTests
    {
        // Which apps get their content validated.
        [Fact]
        public void ValidationFollowsTheTypeTheFeaturesAndTheForcedList()
        {
            Assert.False(ValidationUtils.ValidateExtension("app", ExtensionType.BuiltIn));
            Assert.True(ValidationUtils.ValidateExtension("app", ExtensionType.WebApp));

            FeatureList.Instance.InitializeFromCommandLine("", "extension-validation");
            try
            {
                Assert.False(ValidationUtils.ValidateExtension("app", ExtensionType.WebApp));
                Assert.True(ValidationUtils.ValidateExtension("ppagiehdogdjlomggmoejfamedbjggdggnjbilhe", ExtensionType.WebApp));

                ValidationUtils.SetForcedValidateList(new[] { "app" });
                Assert.True(ValidationUtils.ValidateExtension("app", ExtensionType.Store));
                ValidationUtils.SetForcedValidateList(null);
                Assert.False(ValidationUtils.ValidateExtension("app", ExtensionType.Store));
                Assert.True(ValidationUtils.ValidateExtension("app", ExtensionType.Store, true, new System.Collections.Generic.HashSet<string> { "app" }));
            }
            finally
            {
                FeatureList.Instance.ClearOverrides(FeatureOverrideType.COMMAND_LINE);
            }
        }

        // A URL protocol needs an app id and a scheme without spaces.
        [Fact]
        public void ProtocolRegistrationRefusesIncompleteInfo()
        {
            Assert.Throws<ArgumentException>(() => URLProtocolRegistration.RegisterExtension(new URLProtocolRegistration.ProtocolInfo { Scheme = "myapp" }));
            Assert.Throws<ArgumentException>(() => URLProtocolRegistration.RegisterExtension(new URLProtocolRegistration.ProtocolInfo { UID = "uid" }));
            Assert.Throws<ArgumentException>(() => URLProtocolRegistration.RegisterExtension(new URLProtocolRegistration.ProtocolInfo { UID = "uid", Scheme = "my app" }));
        }

        // An app's schemes are registered as repairUrlProtocol does, each starting the app's copy of the launcher.
        [Fact]
        public void ProtocolRegistrationCopiesTheLauncherAndRegistersItsCommand()
        {
            string uid = "uid" + Guid.NewGuid().ToString("N");
            var info = new URLProtocolRegistration.ProtocolInfo { UID = uid, Name = "My App", Schemes = new[] { "a" + uid, "b" + uid } };
            string launcher = Path.Combine(IxneVia.Client.CommonUtils.HelperCommonConfiguration.PackagesCacheFolder, uid, "My App.exe");
            try
            {
                URLProtocolRegistration.RegisterExtension(info, true);

                Assert.True(File.Exists(launcher));
                foreach (string scheme in info.Schemes)
                {
                    using (var command = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Classes\" + scheme + @"\shell\open\command"))
                    {
                        Assert.Equal("\"" + launcher + "\" -launchapp " + uid + " --origin=urlscheme --parameters=\"%1\"", command.GetValue(""));
                    }
                }
            }
            finally
            {
                foreach (string scheme in info.Schemes)
                {
                    URLProtocolRegistration.UnRegisterExtension(new URLProtocolRegistration.ProtocolInfo { UID = uid, Name = "My App", Scheme = scheme });
                }
            }
        }
        // Whitelisted app files come from the package zip in memory, the rest from the app folder.
        [Fact]
        public void PackageFilesAreReadFromTheZipAndOthersFromTheFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "index.html"), "disk");
            File.WriteAllText(Path.Combine(folder, "logo.png"), "disk-png");
            string opk = Path.Combine(folder, "app.opk");
            using (var zip = new Ionic.Zip.ZipFile())
            {
                zip.AddEntry("index.html", System.Text.Encoding.ASCII.GetBytes("zip"));
                zip.AddEntry("logo.png", System.Text.Encoding.ASCII.GetBytes("zip-png"));
                zip.Save(opk);
            }
            var info = new ExtensionInfo { UID = "app", PathOnDisk = folder, Version = new Version(1, 0) };
            FeatureList.Instance.InitializeFromRemote(new[] { "read-opk-from-memory" }, new string[0]);
            try
            {
                using (var provider = new ExtensionResourceProvider(info, opk))
                {
                    Assert.Equal("zip", Read(provider.GetEntry("index.html")));
                    Assert.Equal("disk-png", Read(provider.GetEntry("logo.png")));
                    byte[] buffer = null;
                    provider.ReadEntry("index.html", ref buffer, out long read);
                    Assert.Equal(3, read);
                    Assert.Throws<UnauthorizedAccessException>(() => provider.GetEntry("../outside.png"));
                }
                info.Unpacked = true;
                using (var provider = new ExtensionResourceProvider(info, opk))
                {
                    Assert.Equal("disk", Read(provider.GetEntry("index.html")));
                }
            }
            finally
            {
                FeatureList.Instance.ClearOverrides(FeatureOverrideType.REMOTE);
                Directory.Delete(folder, true);
            }
        }

        private static string Read(Stream stream)
        {
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
