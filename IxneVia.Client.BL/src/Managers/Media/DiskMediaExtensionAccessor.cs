/*
 * Grants and checks extension access to media folders through a hidden INI marker file named by
 * kMediaAccessFile. A grant writes the extension id as a key in the General section of that file,
 * placed either in the given directory or in the ancestor ending at the extension's name. A check
 * looks for the key in the folder and then in each parent in turn, so a grant on one folder covers
 * everything beneath it. Exceptions are logged and reported as false.
 */
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using System;
using System.IO;

namespace IxneVia.Client.BL.Managers.Media
{
    public static class DiskMediaExtensionAccessor
    {
        private static readonly ILogger _logger = LogHelper.GetLogger();
        private const string kMediaAccessFile = ".owclient.ini";
        private const string kIniSection = "General";

        /// <summary>
        /// Returns true only when the directory exists, the target folder resolves, the marker file
        /// exists or was created, and the id was written into it.
        /// </summary>
        public static bool CreateExtensionAccessibleMediaFolder(string directory, string extensionId, string extensionName = null)
        {
            try
            {
                if (!Directory.Exists(directory))
                {
                    return false;
                }
                // With an extension name, the grant goes to the path cut right after that name.
                // For example, directory C:\Media\Ext\Clips with name Ext gives C:\Media\Ext. If
                // the name is not in the path, the grant fails.
                var targetDirectory = (!String.IsNullOrEmpty(extensionName)) ? GetExtensionParentDirectory(directory, extensionName) : directory;
                if (String.IsNullOrEmpty(targetDirectory))
                {
                    return false;
                }
                var accessFilePath = Path.Combine(targetDirectory, kMediaAccessFile);
                if (!EnsureAccessFileExits(accessFilePath))
                {
                    return false;
                }
                return AddPermittedExtensionToAccessFile(extensionId, accessFilePath);
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Create accessible media folder error '" + extensionId + "' - " + directory, ex);
                return false;
            }
        }

        /// <summary>
        /// Walks up the folder tree, checking each level for the marker key before trying the
        /// parent. At the root Path.GetDirectoryName returns null, Directory.Exists(null) is false,
        /// and the walk ends with false. An empty extensionId fails at once.
        /// </summary>
        public static bool IsMediaFolderExtensionAccessible(string folderPath, string extensionId, string extensionName)
        {
            try
            {
                if (!Directory.Exists(folderPath) || String.IsNullOrEmpty(extensionId))
                {
                    return false;
                }

                var accessFilePath = Path.Combine(folderPath, kMediaAccessFile);
                if (IsExtensionPermittedInAccessFile(extensionId, accessFilePath))
                {
                    return true;
                }

                return IsMediaFolderExtensionAccessible(Path.GetDirectoryName(folderPath), extensionId, extensionName);
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to check if " + extensionId + " ('" + folderPath + "') has permission to media dir", e);
            }

            return false;
        }

        private static string GetExtensionParentDirectory(string directory, string extensionName)
        {
            if (String.IsNullOrEmpty(directory) || String.IsNullOrEmpty(extensionName))
            {
                return null;
            }

            // The match is a substring search over the whole path, not per folder segment, so the
            // cut lands at the end of the first occurrence wherever it appears.
            if (!directory.Contains(extensionName))
            {
                return null;
            }

            return directory.Substring(0, directory.IndexOf(extensionName) + extensionName.Length);
        }

        private static bool IsExtensionPermittedInAccessFile(string extensionId, string accessFilePath)
        {
            try
            {
                if (!File.Exists(accessFilePath))
                {
                    return false;
                }

                // Any non-null value read for the key counts as permitted; the stored text is not
                // compared to "true".
                return new IniFile(accessFilePath).IniReadValue(kIniSection, extensionId, true) != null;
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to check if " + extensionId + " has permission to media dir from file", e);
            }

            return false;
        }

        private static bool AddPermittedExtensionToAccessFile(string extensionId, string accessFilePath)
        {
            try
            {
                // Writes the text "true" for the key, creating or overwriting it.
                new IniFile(accessFilePath).IniWriteValue(kIniSection, extensionId, "true");
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to add extension " + extensionId + " media dir permission", ex);
            }

            return false;
        }

        private static bool EnsureAccessFileExits(string accessFilePath)
        {
            try
            {
                if (!File.Exists(accessFilePath))
                {
                    // The file is marked hidden while the creation handle is still open. The using
                    // block then releases the handle, so the INI code can open the file
                    // afterwards.
                    using (var _ = File.Create(accessFilePath))
                    {
                        File.SetAttributes(accessFilePath, File.GetAttributes(accessFilePath) | FileAttributes.Hidden);
                    }
                }
                // Existence is checked again, so the result reflects the file on disk whether it
                // was just created or already there.
                return File.Exists(accessFilePath);
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to ensure media access file exists @ " + accessFilePath, ex);
            }

            return false;
        }
    }
}
