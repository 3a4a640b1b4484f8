using System;

namespace IxneVia.BL.Interfaces.EventArgs
{
    /// <summary>
    /// IsSucceded defaults to false, so a sender must set it to report success.
    /// </summary>
    public class CaptureScreenShotEventArgs: System.EventArgs
    {
        /// <summary>
        /// Gets file name
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets if succeded
        /// </summary>
        public bool IsSucceded { get; set; }

        /// <summary>
        /// Gets error message, if any.
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
