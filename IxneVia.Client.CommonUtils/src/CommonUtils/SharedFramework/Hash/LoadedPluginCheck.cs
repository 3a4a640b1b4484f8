using System;
using System.IO;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.CommonUtils.SharedFramework.Hash
{
    /// <summary>
    /// Decides whether the file an assembly was actually loaded from matches the file that was
    /// requested.
    ///
    /// Two inputs count as the same: the exact same path, or the exact same bytes.
    /// </summary>
    public static class LoadedPluginCheck
    {
        public enum eResult
        {
            SameFile,
            SameContent,
            DifferentContent,
            Unreadable,
        }

        public static eResult Check(string requestedPath, string loadedPath, out Exception error)
        {
            error = null;

            if (IsSamePath(requestedPath, loadedPath))
            {
                return eResult.SameFile;
            }

            // Both paths are hashed even if the first fails, but error keeps only the first
            // exception.
            string requestedHash = TryHash(requestedPath, ref error);
            string loadedHash = TryHash(loadedPath, ref error);
            if (requestedHash == null || loadedHash == null)
            {
                return eResult.Unreadable;
            }

            if (!string.Equals(requestedHash, loadedHash, StringComparison.OrdinalIgnoreCase))
            {
                return eResult.DifferentContent;
            }

            return eResult.SameContent;
        }

        private static bool IsSamePath(string a, string b)
        {
            if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b))
            {
                return false;
            }

            try
            {
                string fullA = Path.GetFullPath(a);
                string fullB = Path.GetFullPath(b);
                // Case-insensitive because Windows paths are; links or different spellings of one
                // file still fall through to the content check.
                return string.Equals(fullA, fullB, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // A malformed path counts as different, not as an error, so Check goes on to
                // hashing, which reports it.
                return false;
            }
        }

        private static string TryHash(string path, ref Exception error)
        {
            if (string.IsNullOrEmpty(path))
            {
                // Only the first failure is reported; a later problem with the second path never
                // overwrites it.
                error = error ?? new ArgumentException("no path", nameof(path));
                return null;
            }

            try
            {
                // Share read, write and delete so a file that is held open elsewhere can
                // still be opened and hashed.
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read,
                       FileShare.ReadWrite | FileShare.Delete))
                {
                    string hash = HashAlgorithmHelper.ComputeHash(HashAlgorithmHelper.HashType.SHA256, fs);
                    // An empty hash is treated like a read failure, making the pair Unreadable.
                    return string.IsNullOrEmpty(hash) ? null : hash;
                }
            }
            catch (Exception e)
            {
                error = error ?? e;
                return null;
            }
        }
    }
}
