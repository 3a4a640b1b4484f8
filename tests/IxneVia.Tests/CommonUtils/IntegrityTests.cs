using System;
using System.IO;
using System.Security.Cryptography;
using IxneVia.Client.CommonUtils.SharedFramework.Hash;
using IxneVia.Client.CommonUtils.Utils;
using Xunit;

namespace IxneVia.Tests.CommonUtils
{
    public class IntegrityTests
    {
        private static string NewFile(string content)
        {
            string path = Path.Combine(Path.GetTempPath(), "ixnevia-" + Guid.NewGuid().ToString("N") + ".bin");
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void ALoadedPluginMatchesByPathOrContent()
        {
            string a = NewFile("plugin");
            string b = NewFile("plugin");
            string c = NewFile("other");

            Assert.Equal(LoadedPluginCheck.eResult.SameFile, LoadedPluginCheck.Check(a, Path.Combine(Path.GetDirectoryName(a), ".", Path.GetFileName(a)), out _));
            Assert.Equal(LoadedPluginCheck.eResult.SameContent, LoadedPluginCheck.Check(a, b, out _));
            Assert.Equal(LoadedPluginCheck.eResult.DifferentContent, LoadedPluginCheck.Check(a, c, out _));
            Assert.Equal(LoadedPluginCheck.eResult.Unreadable, LoadedPluginCheck.Check(a, a + ".missing", out Exception error));
            Assert.IsType<FileNotFoundException>(error);
            Assert.True(CRPluginAllowlist.IsAllowedOriginalFilename(" GEP-Utils-Plugin.exe "));
            Assert.False(CRPluginAllowlist.IsAllowedOriginalFilename("gep-utils-plugin.dll"));
        }

        [Fact]
        public void AFileIsVerifiedAgainstItsSha256AndStaysLockedWhileHeld()
        {
            string path = NewFile("content");
            string expected;
            using (var sha = SHA256.Create())
            {
                expected = BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(path))).Replace("-", "");
            }

            Assert.Equal(LockedFileVerifier.eResult.Success, LockedFileVerifier.Verify(path, expected, out string actual, out _));
            Assert.Equal(expected.ToLowerInvariant(), actual);
            Assert.Equal(LockedFileVerifier.eResult.HashMismatch, LockedFileVerifier.Verify(path, "00", out _, out _));
            Assert.Equal(LockedFileVerifier.eResult.NoExpectedHash, LockedFileVerifier.Verify(path, "", out _, out _));
            Assert.Equal(LockedFileVerifier.eResult.ReadError, LockedFileVerifier.Verify(path + ".missing", expected, out _, out _));

            Assert.Equal(LockedFileVerifier.eResult.Success, LockedFileVerifier.TryVerifyAndHold(path, expected, out FileStream held, out _, out _));
            using (held)
            {
                Assert.Throws<IOException>(() => new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite));
            }
        }
    }
}
