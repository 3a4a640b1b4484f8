using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.CommonUtils.Utils
{
    /// <summary>
    /// Keeps the files under a supplier's root folder within a size quota: when a file is
    /// created and the folder is over the quota, the supplier's oldest entries are deleted until
    /// it fits. Excluded folders (absolute, or relative to the root) are neither counted nor
    /// deleted, and neither is the file just created.
    /// </summary>
    public class DirectoryQuotaHelper
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        private readonly FileQuotaDirectorySupplier m_Supplier;
        private readonly ulong m_MaxBytes;
        private readonly List<string> m_Excluded;
        private readonly object m_Sync = new object();

        /// <summary>
        /// i_EnforceNow applies the quota to what is already there.
        /// </summary>
        public DirectoryQuotaHelper(FileQuotaDirectorySupplier i_Supplier, ulong i_MaxBytes, IEnumerable<string> i_ExcludedDirectories, bool i_EnforceNow)
        {
            m_Supplier = i_Supplier;
            m_MaxBytes = i_MaxBytes;
            m_Excluded = (i_ExcludedDirectories ?? Enumerable.Empty<string>())
                .Where(d => !string.IsNullOrWhiteSpace(d))
                .Select(d => Path.GetFullPath(Path.Combine(i_Supplier.RootDirectory, d)).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar))
                .ToList();

            if (i_EnforceNow)
            {
                Enforce(null);
            }
        }

        public void OnFileCreated(string i_FilePath)
        {
            Enforce(i_FilePath);
        }

        private void Enforce(string i_KeepPath)
        {
            lock (m_Sync)
            {
                try
                {
                    string root = m_Supplier.RootDirectory;
                    if (!Directory.Exists(root))
                    {
                        return;
                    }

                    ulong total = SizeOf(root);
                    if (total <= m_MaxBytes)
                    {
                        return;
                    }

                    string keep = string.IsNullOrEmpty(i_KeepPath) ? null : Path.GetFullPath(i_KeepPath);
                    DateTimeSortedList supply = m_Supplier.GetSupply();
                    foreach (var entry in supply.ToList())
                    {
                        if (total <= m_MaxBytes)
                        {
                            break;
                        }

                        string path = Path.GetFullPath(entry.Value.FullPath);
                        if (IsExcluded(path) || (keep != null && (IsWithin(keep, path) || string.Equals(keep, path, StringComparison.OrdinalIgnoreCase))))
                        {
                            continue;
                        }

                        ulong size = entry.Value.Type == FileType.Directory ? SizeOf(path) : FileSize(path);
                        if (entry.Value.Type == FileType.Directory)
                        {
                            if (Directory.Exists(path)) Directory.Delete(path, true);
                        }
                        else if (File.Exists(path))
                        {
                            File.Delete(path);
                        }

                        m_Supplier.RemoveFromSupply(entry.Key);
                        total = total > size ? total - size : 0;
                        s_Logger.LogInfo("Quota: removed {0} ({1} bytes), {2} bytes left of {3}", path, size, total, m_MaxBytes);
                    }
                }
                catch (Exception ex)
                {
                    s_Logger.LogErrorEx("Quota enforcement failed", ex);
                }
            }
        }

        private ulong SizeOf(string i_Folder)
        {
            ulong total = 0;
            if (!Directory.Exists(i_Folder))
            {
                return 0;
            }
            foreach (string file in Directory.EnumerateFiles(i_Folder, "*", SearchOption.AllDirectories))
            {
                if (!IsExcluded(file))
                {
                    total += FileSize(file);
                }
            }
            return total;
        }

        private static ulong FileSize(string i_File)
        {
            try
            {
                return File.Exists(i_File) ? (ulong)new FileInfo(i_File).Length : 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        private bool IsExcluded(string i_Path)
        {
            return m_Excluded.Any(excluded => string.Equals(excluded, i_Path, StringComparison.OrdinalIgnoreCase) || IsWithin(i_Path, excluded));
        }

        private static bool IsWithin(string i_Path, string i_Folder)
        {
            return i_Path.StartsWith(i_Folder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }
    }
}
