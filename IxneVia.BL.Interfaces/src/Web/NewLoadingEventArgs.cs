/*
 * Carries one frame's load details: frame ID, URL, main-frame flag, error code and error-page
 * flag.
 */
using System;

namespace IxneVia.BL.Interfaces.Web
{
    public class NewLoadingEventArgs : System.EventArgs
    {
        public long FrameId;
		public string Url;
		public bool IsMainFrame;
		public int ErrorCode;
		public bool IsErrorPage;
    }
}
