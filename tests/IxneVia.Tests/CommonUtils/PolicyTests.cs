using System;
using System.IO;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Utils;
using Xunit;

namespace IxneVia.Tests.CommonUtils
{
    public class PolicyTests
    {
        private static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ixnevia-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void DumpSettingsAreChangedOnlyForTheClientsOwnProcessesAndFolder()
        {
            string windows = NewFolder();
            File.WriteAllText(Path.Combine(windows, "notepad.exe"), "");

            Assert.True(LocalDumpPolicy.IsAcceptableCallerName("IXNEVIA.exe", new[] { windows }, out _));
            Assert.True(LocalDumpPolicy.IsAcceptableCallerName("game.exe", new[] { windows }, out _));
            Assert.False(LocalDumpPolicy.IsAcceptableCallerName("notepad.exe", new[] { windows }, out string reason));
            Assert.Contains(windows, reason);
            Assert.False(LocalDumpPolicy.IsAcceptableCallerName("game.dll", new[] { windows }, out _));
            Assert.False(LocalDumpPolicy.IsAcceptableCallerName("sub/game.exe", new[] { windows }, out _));

            Assert.True(LocalDumpPolicy.MayReplace(false, null));
            Assert.True(LocalDumpPolicy.MayReplace(true, @"C:\Users\a\AppData\Local\Ixnevia\CrashDumps\ "));
            Assert.False(LocalDumpPolicy.MayReplace(true, @"C:\dumps"));
        }

        [Fact]
        public void PathsAreConfinedToTheirRootsAndDeletesRefuseOtherPaths()
        {
            string root = NewFolder();
            string inside = Path.Combine(root, "a", "b.txt");

            Assert.True(SecurePath.TryResolveWithinRoots(inside, new[] { root + "/" }, out string canonical));
            Assert.Equal(Path.GetFullPath(inside), canonical);
            Assert.False(SecurePath.TryResolveWithinRoots(Path.Combine(root, "..", "x"), new[] { root }, out _));
            Assert.False(SecurePath.TryResolveWithinRoots(root + "2", new[] { root }, out _));
            Assert.False(SecurePath.TryResolveWithinRoots("a/b", new[] { root }, out _));

            Assert.False(SafeDirectoryDelete.TryDeleteTree(root, out string error));
            Assert.Equal("not an absolute path on a local fixed drive", error);
            Assert.True(Directory.Exists(root));
        }

        [Fact]
        public void FirewallRuleAndStagedExecutableRefusePathsOffALocalDrive()
        {
            string root = NewFolder();
            string browser = Path.Combine(root, FirewallRulePolicy.BrowserFileName);
            File.WriteAllText(browser, "");

            Assert.False(FirewallRulePolicy.IsAllowed(browser, false, new[] { root }, _ => true, out string canonical, out string reason));
            Assert.Null(canonical);
            Assert.Equal("not an absolute path on a local fixed drive", reason);

            string staging = Path.Combine(root, "staging");
            Assert.Null(StagedExecutable.Create(staging, browser, _ => true, out string error));
            Assert.NotNull(error);
            Assert.False(Directory.Exists(staging));
        }

        [Fact]
        public void ServiceLaunchesRefuseOnlyTheirCommands()
        {
            Assert.True(ServiceCommandPolicy.IsRefused(eSetupCommand.GameListDelta, eRunningSource.SCM));
            Assert.True(ServiceCommandPolicy.IsRefused(eSetupCommand.WriteIdleTime, eRunningSource.SCM));
            Assert.False(ServiceCommandPolicy.IsRefused(eSetupCommand.GameListDelta, eRunningSource.Client));
            Assert.False(ServiceCommandPolicy.IsRefused(eSetupCommand.Update, eRunningSource.SCM));
        }

        [Theory]
        [InlineData("https://download.ixnevia.com/setup.exe", true)]
        [InlineData("https://IXNEVIA.com./setup.exe", true)]
        [InlineData("http://download.ixnevia.com/setup.exe", false)]
        [InlineData("https://notixnevia.com/setup.exe", false)]
        [InlineData("https://evil@ixnevia.com/setup.exe", false)]
        [InlineData("https://ixnevia.com:8443/setup.exe", false)]
        [InlineData("setup.exe", false)]
        public void UpdatesComeOnlyFromIxneviaHostsOverHttps(string url, bool allowed)
        {
            Assert.Equal(allowed, UpdateOfferPolicy.IsAllowedDownloadUrl(url, out string reason));
            Assert.Equal(allowed, reason == null);
        }

        [Fact]
        public void UpdateVersionsAndBlindRepairsFollowTheirRules()
        {
            Assert.True(UpdateOfferPolicy.IsWellFormedVersion("5.1.0.12", out _));
            Assert.False(UpdateOfferPolicy.IsWellFormedVersion("5", out _));
            Assert.False(UpdateOfferPolicy.IsWellFormedVersion(" 5.1", out _));
            Assert.False(UpdateOfferPolicy.IsWellFormedVersion(new string('1', 31) + ".1", out _));

            DateTime now = new DateTime(2024, 5, 1, 12, 0, 0);
            Assert.True(VerifyRepairPolicy.IsBlindRepairAllowed(DateTime.MinValue, null, "1.0", now));
            Assert.True(VerifyRepairPolicy.IsBlindRepairAllowed(now.AddHours(-1), "0.9", "1.0", now));
            Assert.False(VerifyRepairPolicy.IsBlindRepairAllowed(now.AddHours(-23), "1.0", "1.0", now));
            Assert.True(VerifyRepairPolicy.IsBlindRepairAllowed(now.AddHours(-24), "1.0", "1.0", now));
            Assert.True(VerifyRepairPolicy.IsBlindRepairAllowed(now.AddHours(1), "1.0", "1.0", now));
        }

        [Fact]
        public void GamesAreMatchedToTheWindowsVersionTheirSchemesName()
        {
            var win10 = new Version(10, 0, 19045, 3636);
            Assert.True(OSInfoHelper.IsMatchingOSSchemeList("6.1; 10.0.19045", win10));
            Assert.True(OSInfoHelper.IsMatchingOSSchemeList("10", win10));
            Assert.False(OSInfoHelper.IsMatchingOSSchemeList("10.0.1904", win10));
            Assert.False(OSInfoHelper.IsMatchingOSSchemeList("", win10));
            Assert.Equal(OSInfoHelper.eOSVersion.Windows10OrNewer, OSInfoHelper.ToOSVersion(win10));
            Assert.Equal(OSInfoHelper.eOSVersion.Windows8IUp, OSInfoHelper.ToOSVersion(new Version(6, 3)));
            Assert.Equal(OSInfoHelper.eOSVersion.Windows7Up, OSInfoHelper.ToOSVersion(new Version(6, 1, 7601)));
            Assert.Equal(OSInfoHelper.eOSVersion.WindowsXPUp, OSInfoHelper.ToOSVersion(new Version(5, 1)));
        }
    }
}
