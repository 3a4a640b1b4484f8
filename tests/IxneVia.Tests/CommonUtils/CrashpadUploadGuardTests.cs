using System.IO;
using IxneVia.Client.CommonUtils.Utils;
using Xunit;

namespace IxneVia.Tests.CommonUtils
{
    public class CrashpadUploadGuardTests
    {
        [Fact]
        public void UploadIsRefusedFromPagesAndWithoutFormData()
        {
            Assert.False(CrashpadUploadGuard.IsBrowserOriginated("", null));
            Assert.True(CrashpadUploadGuard.IsBrowserOriginated(null, "http://x"));
            Assert.True(CrashpadUploadGuard.IsExpectedContentType("  Multipart/Form-Data; boundary=x"));
            Assert.False(CrashpadUploadGuard.IsExpectedContentType("text/plain"));
        }

        [Theory]
        [InlineData("007", true, "7.json")]
        [InlineData("9999999999", false, null)]
        [InlineData("12345678901", false, null)]
        [InlineData("+7", false, null)]
        public void MetadataFileNameIsRebuiltFromDigits(string pid, bool ok, string name)
        {
            Assert.Equal(ok, CrashpadUploadGuard.TryGetMetadataFileName(pid, out string fileName));
            Assert.Equal(name, fileName);
        }

        [Fact]
        public void DumpPathStaysInItsFolder()
        {
            string folder = Path.GetTempPath();
            Assert.True(CrashpadUploadGuard.TryResolveDumpPath(folder, "a.dmp", out string path));
            Assert.Equal(Path.Combine(Path.GetFullPath(folder).TrimEnd('/', '\\'), "a.dmp"), path);
            foreach (string bad in new[] { "..", "a.dmp:x", " a.dmp", "sub/a.dmp", "" })
            {
                Assert.False(CrashpadUploadGuard.TryResolveDumpPath(folder, bad, out path));
            }
        }
    }
}
