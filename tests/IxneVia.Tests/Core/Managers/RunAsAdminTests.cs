using System;
using System.IO;
using IxneVia.Client.Core.RunAsAdmin;
using Newtonsoft.Json;
using Xunit;

namespace IxneVia.Tests.Core.Managers
{
    // The elevated side of a run-as-administrator file task: it reads its task from the file
    // the client wrote (named "<random>_<encoding>"), does it, and writes the result back there.
    public class RunAsAdminTests
    {
        private sealed class ElevatedFileTask : FileReadWriteAsAdmin
        {
            public void Run(string i_ConfigFile) => RunTaskWithResult(i_ConfigFile);
        }

        private static RunAsAdminBase.TaskCompleteResult RunTask(string folder, FileReadWriteAsAdmin.FileReadWriteConfig config)
        {
            string configFile = Path.Combine(folder, Path.GetRandomFileName() + "_UTF16_LE_BOM");
            File.WriteAllText(configFile, JsonConvert.SerializeObject(config), RunAsAdminBase.GetEncodingFromInternalEncoding(ODKv2API.eEncoding.UTF16_LE_BOM));
            new ElevatedFileTask().Run(configFile);
            return JsonConvert.DeserializeObject<RunAsAdminBase.TaskCompleteResult>(File.ReadAllText(configFile));
        }

        [Fact]
        public void FileTask_WritesIntoANewFolder_ThenReadsItBack()
        {
            string folder = Path.Combine(Path.GetTempPath(), "runasadmin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string target = Path.Combine(folder, "protected", "settings.txt");

            var written = RunTask(folder, new FileReadWriteAsAdmin.FileReadWriteConfig { AccessType = FileReadWriteAsAdmin.AccessType.Write, Path = target, Content = "fps=60" });
            Assert.True(written.IsSuccessful);
            Assert.Equal("fps=60", File.ReadAllText(target));

            var read = RunTask(folder, new FileReadWriteAsAdmin.FileReadWriteConfig { AccessType = FileReadWriteAsAdmin.AccessType.Read, Path = target });
            Assert.True(read.IsSuccessful);
            Assert.Equal("fps=60", read.Content);

            var missing = RunTask(folder, new FileReadWriteAsAdmin.FileReadWriteConfig { AccessType = FileReadWriteAsAdmin.AccessType.Read, Path = Path.Combine(folder, "none.txt") });
            Assert.False(missing.IsSuccessful);
            Assert.False(string.IsNullOrEmpty(missing.Reason));
        }
    }
}
