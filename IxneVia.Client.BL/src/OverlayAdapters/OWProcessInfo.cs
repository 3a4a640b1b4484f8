/*
 * Plain data holder for a process as the overlay layer sees it: four public fields and thirteen
 * settable properties, filled from a native ProcessInfo by ToOWProcessInfo. Nothing is checked on
 * assignment.
 */
using System;

namespace IxneVia.Client.BL.OverlayAdapters
{
    /// <summary>
    /// Class that wraps the OW-Process to be compitable with the
    /// old Ixnevia.Mediator.ProcessInfo implementation
    /// </summary>
    public class OWProcessInfo
    {
        public String FileName;
        public String Name;
        public String CommandLine;
        public UInt32 ID;
        public Boolean IsAdmin { get; set; }
        public Boolean Is64Bit { get; set; }
        public Boolean IsSecondInjection { get; set; }
        /// <summary>
        /// Holds whatever array the native ParentProcessTree returned; it may be null.
        /// </summary>
        public UInt32[] ParentPID { get; set; }
        public eProcessRenderer Renderers { get; set; }
        public String Modules { get; set; }
        public eDetectionSource DetectionSource { get; set; }
        public Boolean DisableFullScreenOptimization { get; set; }
        public long ProcessCreationTime { get; set; }
        public UInt32 ExitCode { get; set; }
        public Boolean IsOOPO { get; set; }
        public Boolean IsApp { get; set; }
        /// <summary>
        /// Built from the native WindowHandle number, so zero means no window.
        /// </summary>
        public IntPtr Window { get; set; }
    }
}
