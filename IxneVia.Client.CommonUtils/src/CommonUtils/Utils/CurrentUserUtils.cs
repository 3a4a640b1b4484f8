using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace IxneVia.Client.CommonUtils.Utils
{
    /// <summary>
    /// Folders of the user at the console, also when this process runs as another account (the
    /// service).
    /// </summary>
    public static class CurrentUserUtils
    {
        private static readonly Guid k_LocalAppData = new Guid("F1B32785-6FBA-4FCF-9D55-7B8E7F157091");
        private static readonly Guid k_RoamingAppData = new Guid("3EB685DB-65F9-4CF6-A03A-E3EF65729F3D");

        [DllImport("shell32.dll")]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr ppszPath);

        /// <summary>
        /// The folder of the interactive user; null when no interactive user is known or the
        /// folder cannot be read for them (only the local and roaming app data folders are read
        /// for another account).
        /// </summary>
        public static string GetInteractiveUserFolderPath(Environment.SpecialFolder i_Folder)
        {
            try
            {
                string sid = InteractiveSessionUser.GetSid();
                if (sid == null)
                {
                    return null;
                }

                using (var current = WindowsIdentity.GetCurrent())
                {
                    if (string.Equals(current.User?.Value, sid, StringComparison.OrdinalIgnoreCase))
                    {
                        return Environment.GetFolderPath(i_Folder);
                    }
                }

                Guid folderId;
                if (i_Folder == Environment.SpecialFolder.LocalApplicationData)
                {
                    folderId = k_LocalAppData;
                }
                else if (i_Folder == Environment.SpecialFolder.ApplicationData)
                {
                    folderId = k_RoamingAppData;
                }
                else
                {
                    return null;
                }

                using (var token = InteractiveSessionUser.OpenSessionToken(sid))
                {
                    if (token == null || SHGetKnownFolderPath(folderId, 0, token.DangerousGetHandle(), out IntPtr path) != 0)
                    {
                        return null;
                    }
                    try
                    {
                        return Marshal.PtrToStringUni(path);
                    }
                    finally
                    {
                        Marshal.FreeCoTaskMem(path);
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
