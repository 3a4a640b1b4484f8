/*
 * Carries an error message that is fixed at construction, because the setter is private.
 */
using System;

namespace IxneVia.BL.Interfaces.EventArgs
{
    public class RecorderFailureEventArgs : System.EventArgs
    {
        public RecorderFailureEventArgs(string i_ErrorMsg)
        {
            this.ErrorMessage = i_ErrorMsg;
        }
        public string ErrorMessage
        {
            get;
            private set;
        }
    }
}
