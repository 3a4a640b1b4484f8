/*
 * Reports memory figures for a process handle, returning 0 for a zero handle or a failed query.
 * GetPrivateMemoryUsage reads the private usage counter through the Windows psapi
 * GetProcessMemoryInfo call. GetPrivateWorkingMemoryUsage gets the private working set from
 * OverlayService instead.
 */
using System;
using System.Runtime.InteropServices;
using IxneVia.Client.BL.OverlayAdapters;

namespace IxneVia.Client.Core.TaskManager
{
    class MemoryUsage
    {
        [DllImport("kernel32.dll")]
        static extern IntPtr GetCurrentProcess();

        /// <summary>
        /// The size passed to GetProcessMemoryInfo comes from this layout, so the field order must
        /// match the native extended counters structure for PrivateUsage to be filled at the right
        /// offset.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct PROCESS_MEMORY_COUNTERS_EX
        {
            public uint cb;
            public uint PageFaultCount;
            public UIntPtr PeakWorkingSetSize;
            public UIntPtr WorkingSetSize;
            public UIntPtr QuotaPeakPagedPoolUsage;
            public UIntPtr QuotaPagedPoolUsage;
            public UIntPtr QuotaPeakNonPagedPoolUsage;
            public UIntPtr QuotaNonPagedPoolUsage;
            public UIntPtr PagefileUsage;
            public UIntPtr PeakPagefileUsage;
            public UIntPtr PrivateUsage;
        }

        [DllImport("psapi.dll", SetLastError = true)]
        static extern bool GetProcessMemoryInfo(IntPtr hProcess, out PROCESS_MEMORY_COUNTERS_EX counters, uint size);

        public static uint GetPrivateMemoryUsage(IntPtr processHandle)
        {
            if (processHandle == IntPtr.Zero) { return 0; }
            PROCESS_MEMORY_COUNTERS_EX pmc;
            if (GetProcessMemoryInfo(processHandle, out pmc, (uint)Marshal.SizeOf(typeof(PROCESS_MEMORY_COUNTERS_EX))))
            {
                // The value is in bytes, and the uint cast keeps only the low 32 bits: for
                // example, 5 GiB reports as 1 GiB.
                return (uint)pmc.PrivateUsage.ToUInt64();
            }
            return 0;
        }

        public static uint GetPrivateWorkingMemoryUsage(IntPtr processHandle)
        {
            if (processHandle == IntPtr.Zero) { return 0; }

            uint scPrivate = 0;
            if (OverlayService.GetProcessPrivateWorkingSet(processHandle, ref scPrivate))
                return scPrivate;

            return 0;
        }
    }
}
