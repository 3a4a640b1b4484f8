using System;

namespace IxneVia.Client.CommonUtils.Utils
{
    /// <summary>
    /// Whether a supply entry is a single file or a whole folder.
    /// </summary>
    public enum FileType
    {
        File,
        Directory
    }

    /// <summary>
    /// Supplies the entries under a root folder that a quota may remove, oldest first.
    /// </summary>
    public abstract class FileQuotaDirectorySupplier
    {
        protected FileQuotaDirectorySupplier(string rootDirectory)
        {
            RootDirectory = rootDirectory;
        }

        public string RootDirectory { get; }

        public abstract DateTimeSortedList GetSupply();

        public abstract void RemoveFromSupply(DateTime key);
    }
}
