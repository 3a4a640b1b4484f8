using System;

namespace IxneVia.BL.Interfaces.EventArgs
{
    public class UploadCompletedEventArgs : System.EventArgs
    {

        /// <summary>
        /// ResponseData may be null or empty. It is not an error indicator.
        /// </summary>
        public UploadCompletedEventArgs()
        {
	    }

        /// <summary>
        /// Some uploadTracking services (currently Youtube) will return a response. There is no error code and there may be empty. But this gives the UI the opportunity to alert users on anything he or she may want to know
        /// </summary>
        public string ResponseData { get; set; }
    }
}
