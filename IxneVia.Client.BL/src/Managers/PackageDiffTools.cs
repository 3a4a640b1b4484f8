using System;
using System.Diagnostics;
using System.IO;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using SharpCompress.Archives;
using SharpCompress.Archives.SevenZip;
using SharpCompress.Common;

namespace IxneVia.Client.BL.Managers
{
    /// <summary>
    /// Applies a binary diff to an app package with the courgette tool (an outside program
    /// shipped beside the client), and checks the result against the package's MD5.
    /// </summary>
    internal static class CourgetteDiffHelper
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);
        private const int k_ApplyTimeoutMilli = 5 * 60 * 1000;

        public class ApplyDiffParams
        {
            /// <summary>The MD5 the patched file must have; null skips the check.</summary>
            public string OutputFileMD5 { get; set; }
        }

        public static string ToolPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "courgette.exe");

        /// <summary>True when the courgette tool is there to apply diffs.</summary>
        public static bool IsValid => File.Exists(ToolPath);

        public static bool ApplyDiff(string i_OldFile, string i_DiffFile, string i_OutputFile, ApplyDiffParams i_Params)
        {
            var startInfo = new ProcessStartInfo(ToolPath, $"-apply \"{i_OldFile}\" \"{i_DiffFile}\" \"{i_OutputFile}\"")
            {
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using (Process process = Process.Start(startInfo))
            {
                if (!process.WaitForExit(k_ApplyTimeoutMilli))
                {
                    s_Logger.LogError("courgette timed out applying " + i_DiffFile);
                    process.Kill();
                    return false;
                }
                if (process.ExitCode != 0)
                {
                    s_Logger.LogError("courgette failed applying {0} (exit code {1})", i_DiffFile, process.ExitCode);
                    return false;
                }
            }

            if (!File.Exists(i_OutputFile))
            {
                return false;
            }
            string expectedMD5 = i_Params?.OutputFileMD5;
            if (!String.IsNullOrEmpty(expectedMD5) && !expectedMD5.Equals(FilesHelper.GetMD5HashFromFile(i_OutputFile), StringComparison.OrdinalIgnoreCase))
            {
                s_Logger.LogError("The file patched from {0} has the wrong MD5", i_DiffFile);
                return false;
            }
            return true;
        }
    }

    /// <summary>Unpacks the 7z archives the package diffs come in.</summary>
    internal static class Nsis7zHandler
    {
        public static void Extract(string i_ArchivePath, string i_TargetDirectory)
        {
            using (SevenZipArchive archive = SevenZipArchive.Open(i_ArchivePath))
            {
                foreach (SevenZipArchiveEntry entry in archive.Entries)
                {
                    if (!entry.IsDirectory)
                    {
                        entry.WriteToDirectory(i_TargetDirectory, new ExtractionOptions { ExtractFullPath = true, Overwrite = true });
                    }
                }
            }
        }
    }
}
