using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.CommonUtils.Utils
{
    /// <summary>
    /// setup commands that are refused when the process was started by the service control manager
    /// </summary>
    public static class ServiceCommandPolicy
    {
        /// <summary>
        /// the commands never accepted from a service launch
        /// </summary>
        public static bool IsRefusedFromService(eSetupCommand command)
        {
            switch (command)
            {
                case eSetupCommand.GameListDelta:
                case eSetupCommand.WriteIdleTime:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsRefused(eSetupCommand command, eRunningSource runFrom)
        {
            // Only the SCM launch source refuses; other sources accept every command.
            return runFrom == eRunningSource.SCM && IsRefusedFromService(command);
        }
    }

    /// <summary>
    /// a copy of an executable in a folder only SYSTEM and the administrators can write to:
    ///     the copy is verified as signed by Ixnevia after it is made, so the file that was checked
    ///     is the file that is launched, not whatever the path named; the folder is removed on Dispose.
    /// </summary>
    public sealed class StagedExecutable : IDisposable
    {
        public string FilePath { get; }
        public string Folder { get; }

        private StagedExecutable(string folder, string filePath)
        {
            Folder = folder;
            FilePath = filePath;
        }

        /// <summary>
        /// returns null on failure, leaving nothing behind and with the reason in error;
        ///     folders in the staging root older than k_StaleFolderAge are removed before a new one is made
        /// </summary>
        public static StagedExecutable Create( string stagingRoot, string sourcePath, out string error )
        {
            return Create(stagingRoot, sourcePath, IsSignedByIxnevia, out error);
        }

        /// <summary>
        /// verify is given the path of the copy
        /// </summary>
        public static StagedExecutable Create(string stagingRoot, string sourcePath,
            Func<string, bool> verify, out string error)
        {
            error = null;
            // The source is checked before anything is created, so a rejected path leaves no
            // folder behind.
            if (!SecurePath.IsLocalFixedDrivePath(sourcePath))
            {
                error = "not an absolute path on a local fixed drive";
                return null;
            }
            if (!String.Equals(Path.GetExtension(sourcePath), ".exe", StringComparison.OrdinalIgnoreCase))
            {
                error = "not an .exe";
                return null;
            }
            // Stale folders are cleaned on every Create, so a folder that Dispose could not remove
            // is retried on a later run.
            RemoveStaleFolders(stagingRoot);
            // A fresh GUID folder per copy keeps two stagings of the same file name apart.
            string folder = Path.Combine(stagingRoot, Guid.NewGuid().ToString("N"));
            StagedExecutable staged = new StagedExecutable(folder, Path.Combine(folder, Path.GetFileName(sourcePath)));
            try
            {
                Directory.CreateDirectory(stagingRoot);
                // The folder is made administrators-only before the copy, so no one else can swap
                // the file between copy and check.
                Directory.CreateDirectory(folder, AdministratorsOnly());
                using (FileStream source = new FileStream(sourcePath, FileMode.Open,
                    FileAccess.Read, FileShare.Read))
                using (FileStream target = new FileStream(staged.FilePath, FileMode.CreateNew,
                    FileAccess.Write, FileShare.None))
                    source.CopyTo(target);
            }
            catch (Exception ex)
            {
                // Dispose removes the folder on every failure path, so a caller given null has
                // nothing to clean up.
                staged.Dispose();
                error = $"copy failed - {ex.Message}";
                return null;
            }
            // The check runs on the copy, not on sourcePath, so a later change to the source does
            // not affect what is launched.
            if (!verify(staged.FilePath))
            {
                staged.Dispose();
                error = "signature verification failed";
                return null;
            }
            return staged;
        }

        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);
        /// <summary>
        /// how old a folder left in the staging root must be before it is removed
        /// </summary>
        private static readonly TimeSpan k_StaleFolderAge = TimeSpan.FromMinutes(15);
        /// <summary>
        /// the wait between two attempts to remove the folder
        /// </summary>
        private static readonly TimeSpan k_DeleteRetryDelay = TimeSpan.FromSeconds(1);
        /// <summary>
        /// how often removing the folder is tried - a folder that is left is logged and removed later by RemoveStaleFolders
        /// </summary>
        private const int k_DeleteAttempts = 3;

        public void Dispose()
        {
            System.Exception error = null;
            for (int attempt = 0; attempt < k_DeleteAttempts; attempt++)
            {
                // The first attempt runs at once; with 3 attempts the longest wait is about 2
                // seconds.
                if (attempt > 0) System.Threading.Thread.Sleep(k_DeleteRetryDelay);
                if (TryDeleteFolder(Folder, out error)) return;
            }
            s_Logger.LogInfo($"Staged folder not removed yet: {Folder} - {(error != null ? error.Message : null)}");
        }

        private static bool TryDeleteFolder(string folder, out System.Exception error)
        {
            error = null;
            try
            {
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
                return true;
            }
            catch (System.Exception ex)
            {
                error = ex;
                return false;
            }
        }

        private static bool IsSignedByIxnevia(string path)
        {
            return FileUtils.FileSignedByIxnevia(path, true, false, true);
        }

        static DirectorySecurity AdministratorsOnly()
        {
            DirectorySecurity security = new DirectorySecurity();
            // a created folder takes its rights from the parent - an open parent would make the security useless
            security.SetAccessRuleProtection(true, false);
            foreach (WellKnownSidType sidType in new[]
            {
                WellKnownSidType.LocalSystemSid,
                WellKnownSidType.BuiltinAdministratorsSid,
            })
            {
                security.AddAccessRule(new FileSystemAccessRule(
                    new SecurityIdentifier(sidType, null),
                    FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow));
            }
            return security;
        }

        /// <summary>
        /// removes the folders of the staging root created more than k_StaleFolderAge ago - ones a run could not remove
        /// </summary>
        public static void RemoveStaleFolders(string stagingRoot)
        {
            try
            {
                if (!Directory.Exists(stagingRoot)) return;
                foreach (string folder in Directory.GetDirectories(stagingRoot))
                {
                    // Age comes from creation time: a folder made 10 minutes ago is kept, one made
                    // 16 minutes ago is removed.
                    if (DateTime.UtcNow - Directory.GetCreationTimeUtc(folder) < k_StaleFolderAge) continue;
                    Exception error;
                    if (!TryDeleteFolder(folder, out error))
                        s_Logger.LogInfo($"Stale staged folder not removed: {folder} - {error.Message}");
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogInfo($"Staging folder sweep skipped - {ex.Message}");
            }
        }
    }
}
