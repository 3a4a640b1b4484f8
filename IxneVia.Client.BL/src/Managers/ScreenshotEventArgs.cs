namespace IxneVia.Client.BL.Managers
{
using System;

    /// <summary>
    /// event args for reporting screenshots make or change
    /// </summary>
    public class ScreenshotEventArgs : EventArgs
    {
        public eScreenshotCaptureOrigin Origin { get; set; }
        public string FilePath { get; set; }
        /// <summary>
        /// Set when the capture failed; FilePath may then be unset.
        /// </summary>
        public string Error { get; set; }
    }
}
