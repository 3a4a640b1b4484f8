using System;
using System.IO;
using IxneVia.Client.Core.ODKv2.Wakeup;
using Xunit;

namespace IxneVia.Tests.Core.ODKv2
{
    // An app's wake-up rule on a folder of the disk.
    public class WakeupRulesTests
    {
        private static global::ODKv2API.WakeupOptions FolderRule(object parameters) =>
            new global::ODKv2API.WakeupOptions { type = global::ODKv2API.eWakeupType.file_system, parameters = parameters };

        [Fact]
        public void FileSystemRule_WatchesAnExistingFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "wakeup-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                IExtensionWakeupRule rule = WakeupRulesFactory.CreateRule("app", "replays", FolderRule(new { path = folder }), out string error);

                Assert.Null(error);
                Assert.Equal("file_system", rule.Type);
                Assert.Equal("replays", rule.Name);
                Assert.Equal(folder, ((FileSystemWakeupRule)rule).Path);
                rule.Stop();
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void FileSystemRule_WithoutAnExistingPath_IsRefusedWithTheReason()
        {
            Assert.Null(WakeupRulesFactory.CreateRule("app", "r", FolderRule(null), out string noParameters));
            Assert.Equal("missing |parameters| object", noParameters);

            Assert.Null(WakeupRulesFactory.CreateRule("app", "r", FolderRule(new { other = 1 }), out string noPath));
            Assert.Equal("invalid parameters: |path| is missing", noPath);

            string missing = Path.Combine(Path.GetTempPath(), "wakeup-missing-" + Guid.NewGuid().ToString("N"));
            Assert.Null(WakeupRulesFactory.CreateRule("app", "r", FolderRule(new { path = missing }), out string notFound));
            Assert.Equal("path doesn't exists: " + missing, notFound);
        }
    }
}
