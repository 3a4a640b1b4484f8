/*
 * Frees process memory on request, using GC collections on a worker thread and trimming of the
 * Windows working set. Both PerformGCCollect overloads skip the call when the last collection was
 * queued less than the given interval ago.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace IxneVia.Client.CommonUtils.Utils
{
    public class MemoryController
    {
        public static int kGCCollectMinInterval = 2000; // 2 seconds
        /// <summary>
        /// Starts at MinValue, so the first PerformGCCollect always passes the interval check.
        /// </summary>
        static DateTime _lastGC = DateTime.MinValue;

        [DllImport("psapi.dll")]
        static extern bool EmptyWorkingSet(IntPtr hProcess);

        public static void ClearWorkingSet()
        {
            try
            {
                using (var process = Process.GetCurrentProcess())
                {
                    EmptyWorkingSet(process.Handle);
                }
            } catch {}
        }

        /// <summary>
        /// Trims the working set about 5 seconds later. The task is not awaited.
        /// </summary>
        public static void ClearWorkingSetDelyAsync()
        {
            try
            {
                _ = Task.Delay(5000).ContinueWith(t => ClearWorkingSet());
            } catch {}
        }

        public static void PerformGCCollect(int minimumIntervalMS, bool waitForPendingFinalizers = false)
        {
            // For example, a collection queued 1500 ms ago with a 2000 ms interval is skipped.
            if ((DateTime.Now - _lastGC).TotalMilliseconds < minimumIntervalMS)
                return;

            Collect(waitForPendingFinalizers);
        }

        public static void PerformGCCollect(bool waitForPendingFinalizers = false)
        {
            if ((DateTime.Now - _lastGC).TotalMilliseconds < kGCCollectMinInterval)
                return;

            Collect(waitForPendingFinalizers);
        }

        static void Collect(bool waitForPendingFinalizers = false)
        {
            // The timestamp is set before the work is queued, so calls made before the collection
            // actually runs are still throttled.
            _lastGC = DateTime.Now;
            ThreadPool.QueueUserWorkItem(a => {
                try
                {
                    Thread.Sleep(500);
                    GC.Collect();
                    if (waitForPendingFinalizers)
                        GC.WaitForPendingFinalizers();
                }
                catch {}
            });
        }
    }
}
