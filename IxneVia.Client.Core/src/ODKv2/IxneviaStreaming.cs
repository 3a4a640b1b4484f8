using System;
using Microsoft.Win32;

namespace IxneVia.Client.Core.ODKv2
{
    /// <summary>
    /// What the capture code asks about streams' recordings: the file behind a recording's media
    /// address, and whether the system's folder protection keeps programs from writing them.
    /// </summary>
    public class IxneviaStreaming
    {
        private const string k_FolderProtectionKey = @"SOFTWARE\Microsoft\Windows Defender\Windows Defender Exploit Guard\Controlled Folder Access";

        /// <summary>"ixnevia://media/recordings/..." is a file in the video captures folder.</summary>
        public static string GetVideoResourcePath(string i_Url)
        {
            return IxneviaVideos.GetMediaFilePathFromIxneviaMediaUrl(i_Url);
        }

        /// <summary>
        /// True when the system's controlled folder access (ransomware protection) is on, which
        /// refuses folders to programs it does not allow.
        /// </summary>
        public static bool IsFolderProtectionBlocking()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(k_FolderProtectionKey, false))
                {
                    return Convert.ToInt32(key?.GetValue("EnableControlledFolderAccess") ?? 0) == 1;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
