using System.IO;

namespace IxneVia.Client.CommonUtils.Utils
{
    public static class DirectoryUtils
    {
        /// <summary>
        /// Copies a folder's files and subfolders into another folder (created when missing),
        /// overwriting files of the same name.
        /// </summary>
        public static void CopyAll(DirectoryInfo i_Source, DirectoryInfo i_Target)
        {
            Directory.CreateDirectory(i_Target.FullName);
            foreach (FileInfo file in i_Source.GetFiles())
                file.CopyTo(Path.Combine(i_Target.FullName, file.Name), true);
            foreach (DirectoryInfo dir in i_Source.GetDirectories())
                CopyAll(dir, i_Target.CreateSubdirectory(dir.Name));
        }
    }
}
