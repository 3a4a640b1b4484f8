/*
 * Carries a single URL to event handlers as a public field.
 */
using System;

namespace IxneVia.BL.Interfaces.Web
{
    public class NewUrlEventArgs : System.EventArgs
    {
        public string Url;
    }
}
