/*
 * Event data carrying the new and previous DPI values of a DPI change.
 */
using System;

namespace Ixnevia.Cef.Browser.Views.Controls
{
    public class DPIChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Takes the new DPI first and the previous DPI second.
        /// </summary>
        public DPIChangedEventArgs(double newDPI, double prevDPI)
        {
            PrevDPI = prevDPI;
            NewDPI = newDPI;
        }

        public double PrevDPI { get; private set; }

        public double NewDPI { get; private set; }
    }
}
