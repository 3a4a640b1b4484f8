using System;
using System.Diagnostics;
using System.Management;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.CommonUtils
{
    public static class WMIUtil
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        public static string GetProcessUserInfo(this Process i_ProcessHandle)
        {
            string OwnerInfo = string.Empty;
            try
            {
                string Query = "Select * From Win32_Process Where ProcessID = " + i_ProcessHandle.Id;
                var Searcher = new ManagementObjectSearcher(Query);
                var ProcessList = Searcher.Get();

                // A process ID matches at most one process, so this loop runs once at most.
                foreach (ManagementObject process in ProcessList)
                {
                    string[] argList = new string[] { string.Empty, string.Empty };
                    // GetOwner fills slot 0 of the array with the user name and slot 1 with the
                    // domain.
                    process.InvokeMethod("GetOwner", argList);

                    if (argList.Length > 1)
                    {
                        // For example, user svc in domain WORK gives WORK\svc.
                        OwnerInfo = argList[1] + "\\" + argList[0];
                    }
                }
            }
            catch (Exception e)
            {
                // The error is logged and not rethrown, so the caller still gets the empty string.
                s_Logger.HandleCatch(e, "Unable to get process info on: " + i_ProcessHandle.ProcessName + " (" + i_ProcessHandle.Id + ")", false);
            }

            return OwnerInfo;
        }
    }
}
