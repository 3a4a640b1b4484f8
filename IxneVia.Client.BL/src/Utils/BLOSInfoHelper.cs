using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using IxneVia.Client.CommonUtils;

namespace IxneVia.Client.BL.Utils
{
    /// <summary>
    /// Facts about other processes of the machine.
    /// </summary>
    public static class BLOSInfoHelper
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsWow64Process(IntPtr i_Process, [MarshalAs(UnmanagedType.Bool)] out bool o_Wow64Process);

        /// <summary>
        /// Whether the process runs as 64-bit: on a 32-bit Windows every process is 32-bit; on a
        /// 64-bit one a process under WOW64 is 32-bit. UNKNOWN when the process can't be asked
        /// (it ended, or access is denied).
        /// </summary>
        public static OSInfoHelper.eProcessBitMode IsWin64Process(Process i_Process)
        {
            if (!Environment.Is64BitOperatingSystem)
            {
                return OSInfoHelper.eProcessBitMode.BIT_32;
            }

            try
            {
                bool wow64;
                if (!IsWow64Process(i_Process.Handle, out wow64))
                {
                    return OSInfoHelper.eProcessBitMode.UNKNOWN;
                }

                return wow64 ? OSInfoHelper.eProcessBitMode.BIT_32 : OSInfoHelper.eProcessBitMode.BIT_64;
            }
            catch (Exception)
            {
                return OSInfoHelper.eProcessBitMode.UNKNOWN;
            }
        }
    }
}
