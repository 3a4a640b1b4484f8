using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace IxneVia.Client.CommonUtils.Utils
{
    /// <summary>
    /// File helpers: signature check, path clean-up, media kinds.
    /// </summary>
    public static class FileUtils
    {
        private const string k_SignerName = "Ixnevia";

        private static readonly string[] k_ImageExtensions = { ".png", ".jpg", ".jpeg", ".gif", ".bmp" };
        private static readonly string[] k_VideoExtensions = { ".mp4", ".mov", ".avi", ".mkv", ".webm", ".wmv" };

        /// <summary>
        /// True when the file carries a valid Authenticode signature (WinVerifyTrust) whose
        /// signer certificate names Ixnevia. i_CheckRevocation asks WinVerifyTrust to check the
        /// whole chain for revocation; i_AllowTestSigned accepts a signer that merely contains
        /// the name (e.g. a test certificate); i_RequireValidChain also builds the signer's chain.
        /// </summary>
        public static bool FileSignedByIxnevia(string i_Path, bool i_CheckRevocation, bool i_AllowTestSigned, bool i_RequireValidChain)
        {
            try
            {
                if (string.IsNullOrEmpty(i_Path) || !File.Exists(i_Path) || !WinTrust.Verify(i_Path, i_CheckRevocation))
                {
                    return false;
                }

                using (var signer = new X509Certificate2(X509Certificate.CreateFromSignedFile(i_Path)))
                {
                    string name = signer.GetNameInfo(X509NameType.SimpleName, false) ?? string.Empty;
                    bool nameMatches = i_AllowTestSigned
                        ? name.IndexOf(k_SignerName, StringComparison.OrdinalIgnoreCase) >= 0
                        : name.StartsWith(k_SignerName, StringComparison.OrdinalIgnoreCase);
                    if (!nameMatches)
                    {
                        return false;
                    }

                    if (i_RequireValidChain)
                    {
                        using (var chain = new X509Chain())
                        {
                            chain.ChainPolicy.RevocationMode = i_CheckRevocation ? X509RevocationMode.Online : X509RevocationMode.NoCheck;
                            return chain.Build(signer);
                        }
                    }
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Removes what comes before the path proper: surrounding quotes and spaces, a "\\?\"
        /// prefix and a "file:///" scheme.
        /// </summary>
        public static string RemoveInvalidPrefix(string i_Path)
        {
            if (string.IsNullOrEmpty(i_Path))
            {
                return i_Path;
            }

            string path = i_Path.Trim().Trim('"').Trim();
            if (path.StartsWith(@"\\?\", StringComparison.Ordinal))
            {
                path = path.Substring(4);
            }
            if (path.StartsWith("file:///", StringComparison.OrdinalIgnoreCase))
            {
                path = path.Substring(8);
            }
            return path;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint QueryDosDevice(string lpDeviceName, StringBuilder lpTargetPath, int ucchMax);

        /// <summary>
        /// Maps a device path ("\Device\HarddiskVolume2\x") to a drive path ("C:\x"); throws when
        /// no drive holds the device.
        /// </summary>
        public static string FromDevicePath(string i_DevicePath)
        {
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                string driveName = drive.Name.TrimEnd('\\');
                var target = new StringBuilder(1024);
                if (QueryDosDevice(driveName, target, target.Capacity) == 0)
                {
                    continue;
                }

                string device = target.ToString();
                if (i_DevicePath.StartsWith(device + @"\", StringComparison.OrdinalIgnoreCase))
                {
                    return driveName + i_DevicePath.Substring(device.Length);
                }
            }
            throw new FileNotFoundException("no drive for the device path", i_DevicePath);
        }

        public static byte[] ConvertToByteArray(string i_Path)
        {
            return File.ReadAllBytes(i_Path);
        }

        public static bool IsImage(FileInfo i_File)
        {
            return HasExtension(i_File, k_ImageExtensions);
        }

        public static bool IsVideo(FileInfo i_File)
        {
            return HasExtension(i_File, k_VideoExtensions);
        }

        private static bool HasExtension(FileInfo i_File, string[] i_Extensions)
        {
            return i_File != null && Array.Exists(i_Extensions, e => string.Equals(e, i_File.Extension, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// WinVerifyTrust with the generic Authenticode action, on a file.
        /// </summary>
        private static class WinTrust
        {
            private static readonly Guid k_GenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            private struct WINTRUST_FILE_INFO
            {
                public uint cbStruct;
                public string pcwszFilePath;
                public IntPtr hFile;
                public IntPtr pgKnownSubject;
            }

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            private struct WINTRUST_DATA
            {
                public uint cbStruct;
                public IntPtr pPolicyCallbackData;
                public IntPtr pSIPClientData;
                public uint dwUIChoice;
                public uint fdwRevocationChecks;
                public uint dwUnionChoice;
                public IntPtr pFile;
                public uint dwStateAction;
                public IntPtr hWVTStateData;
                public IntPtr pwszURLReference;
                public uint dwProvFlags;
                public uint dwUIContext;
                public IntPtr pSignatureSettings;
            }

            [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
            private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, IntPtr pWVTData);

            public static bool Verify(string i_Path, bool i_CheckRevocation)
            {
                var fileInfo = new WINTRUST_FILE_INFO { cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)), pcwszFilePath = i_Path };
                IntPtr pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
                IntPtr pData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_DATA)));
                try
                {
                    Marshal.StructureToPtr(fileInfo, pFile, false);
                    var data = new WINTRUST_DATA
                    {
                        cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA)),
                        dwUIChoice = 2, // WTD_UI_NONE
                        fdwRevocationChecks = i_CheckRevocation ? 1u : 0u, // WTD_REVOKE_WHOLECHAIN / NONE
                        dwUnionChoice = 1, // WTD_CHOICE_FILE
                        pFile = pFile,
                        dwProvFlags = i_CheckRevocation ? 0u : 0x80u // WTD_CACHE_ONLY_URL_RETRIEVAL when not revoking
                    };
                    Marshal.StructureToPtr(data, pData, false);
                    return WinVerifyTrust(IntPtr.Zero, k_GenericVerifyV2, pData) == 0;
                }
                finally
                {
                    Marshal.FreeHGlobal(pData);
                    Marshal.FreeHGlobal(pFile);
                }
            }
        }
    }
}
