using System.IO;

namespace OpenMcdf
{
    /// <summary>
    /// Folders to compound files and back, on the OpenMcdf API: each folder is a storage, each
    /// file a stream. An app package is kept uncompressed this way, so that a binary diff of two
    /// versions stays small.
    /// </summary>
    public static class Utils
    {
        /// <summary>Writes the folder's files and subfolders into a new compound file.</summary>
        public static void CreateCompoundFileForDirectory(string i_Directory, string i_CompoundFile)
        {
            using (RootStorage root = RootStorage.Create(i_CompoundFile))
            {
                AddDirectory(root, new DirectoryInfo(i_Directory));
            }
        }

        /// <summary>Writes the compound file's streams and storages out as files and folders.</summary>
        public static void ExtractCompoundFileToDirectory(string i_CompoundFile, string i_Directory)
        {
            using (RootStorage root = RootStorage.OpenRead(i_CompoundFile))
            {
                ExtractStorage(root, i_Directory);
            }
        }

        private static void AddDirectory(Storage i_Storage, DirectoryInfo i_Directory)
        {
            foreach (FileInfo file in i_Directory.GetFiles())
            {
                using (CfbStream stream = i_Storage.CreateStream(file.Name))
                using (FileStream source = file.OpenRead())
                {
                    source.CopyTo(stream);
                }
            }
            foreach (DirectoryInfo subDirectory in i_Directory.GetDirectories())
            {
                AddDirectory(i_Storage.CreateStorage(subDirectory.Name), subDirectory);
            }
        }

        private static void ExtractStorage(Storage i_Storage, string i_Directory)
        {
            Directory.CreateDirectory(i_Directory);
            foreach (EntryInfo entry in i_Storage.EnumerateEntries())
            {
                string path = Path.Combine(i_Directory, entry.Name);
                if (entry.Type == EntryType.Storage)
                {
                    ExtractStorage(i_Storage.OpenStorage(entry.Name), path);
                }
                else
                {
                    using (CfbStream stream = i_Storage.OpenStream(entry.Name))
                    using (FileStream target = File.Create(path))
                    {
                        stream.CopyTo(target);
                    }
                }
            }
        }
    }
}
