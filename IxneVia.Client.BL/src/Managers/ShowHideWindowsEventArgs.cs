namespace IxneVia.Client.BL.Managers
{
using System;

    /// <summary>
    /// event args for requesting to show or hide windows
    /// </summary>
    public class ShowHideWindowsEventArgs : EventArgs
    {
        /// <summary>
        /// The single action the receiver should carry out.
        /// </summary>
        public eShowHideWindowsAction ShowHideWindowsAction { get; set; }
    }
}
