/*
 * Represents the out-of-process overlay as a component extension and reports that process's
 * crashes as this extension's crashes. The instance subscribes to the static
 * OOPOverlayTrackingHelper.OOPCrashEvent when built and unsubscribes when disposed. Only non-zero
 * exits of type "goop" go on to ExtensionCrashHandler, with a crash id that includes the running
 * game's class id when one is known.
 */
using Ixnevia.Cef.Browser.Views;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.ODKv2.Crash;
using IxneVia.Client.BL;
using IxneVia.Client.BL.OverlayAdapters;
using Ionic.Zip;
using IxneVia.Client.CommonUtils.SharedFramework;
using System;
using IxneVia.Client.CommonUtils;
using System.Diagnostics;

namespace IxneVia.Client.Core.ODKv2
{
    /// <summary>
    /// Extension type for GPM Out Of Process (specific per class version) 
    /// </summary>
    public sealed class ExtensionGOOP : ComponentExtension
    {
        public ExtensionGOOP(Ixnevia.Extensions.IExtensionsService service, ExtensionData data) : base(service, data)
        {
            // A static event holds this handler until Dispose removes it, so Dispose must run or
            // the instance keeps receiving crashes.
            OOPOverlayTrackingHelper.OOPCrashEvent += OnOOPCrashEvent;
        }

        public override void Dispose()
        {
            OOPOverlayTrackingHelper.OOPCrashEvent -= OnOOPCrashEvent;
            base.Dispose();
        }

        public override string GetRendererProcessName()
        {
            return "ow-overlay";
        }

        public override void AddFilesToCrashLog(ZipFile zip, int processId)
        {
            // Does not collect log file or content file
        }

        public override void PostUploadCrashLogs()
        {
            base.PostUploadCrashLogs();
        }

        private void OnOOPCrashEvent(object sender, IOOPCrashData info)
        {
            try
            {
                // A zero exit code is treated as a normal exit, and other out-of-process types are
                // left to their own handlers.
                if (info.ExitCode == 0 || info.OOPType != "goop")
                    return;
                string crashId = info.OOPType;

                var classId = LoginSession.Instance?.GamesManager?.GetCurrentlyPlayedGame()?.GetGameClassId();
                // Example: type "goop" while game class 5426 is running gives "goop-5426"; with no
                // game or class id 0 it stays "goop".
                if (classId != null && classId.GetValueOrDefault() != 0)
                    crashId = string.Format("{0}-{1}", info.OOPType, classId);

                // Reports the crashed process's PID, not this process's.
                ExtensionCrashHandler.Instance.OnExtensionCrash(this, ProcessTerminationStatus.ProcessCrashed, crashId, info.OOPPID);
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx($"report '{info.OOPType}' crash error ", ex);
            }
        }
    }
}
