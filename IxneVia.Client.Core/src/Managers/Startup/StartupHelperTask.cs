using IxneVia.Client.Core.Helpers;
using IxneVia.Client.CommonUtils.Logging;
using System;
using System.Threading;
using System.Runtime.InteropServices;

namespace IxneVia.Client.Core.Managers.Startup
{
    /// <summary>
    /// Runs list of managers that need to perform fix task on program start.<br/>
    /// This class should run all task in separate threads, so it won't halt the b2b start up process
    /// </summary>
    class StartupHelperTask
    {
        static readonly ILogger s_Logger = LogHelper.GetLogger();
        const string k_Ixnevia = "Ixnevia";

        [DllImport("Shell32.dll")]
        private static extern int SHChangeNotify(int eventId, int flags, IntPtr item1, IntPtr item2);

        /// <summary>
        /// Returns at once, because the DVR cleanup is only queued and is not awaited.
        /// </summary>
        public static void OnApplicationStart()
        {
            RunTaskSafe(() =>
            {
                XboxDVRHelper.RemoveIxneviaFromDVR();
            });
        }

        /// <summary>
        /// Queues the action on the thread pool. Exceptions thrown by the action are swallowed
        /// inside the work item. Only a failure to queue the work item is logged.
        /// </summary>
        private static void RunTaskSafe(Action action)
        {
            try
            {
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try
                    {
                        action();
                    }
                    catch { }
                });
                return;
            }
            catch (Exception e)
            {
                s_Logger.LogErrorEx("StartupHelperTask error: ", e);
            }
        }
    }
}
