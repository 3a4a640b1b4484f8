/*
 * Carries a single string value.
 */
using System;

namespace IxneVia.BL.Interfaces.EventArgs
{
    public class StringEventArgs : System.EventArgs
    {
        public string String { get; set; }
    }
}
