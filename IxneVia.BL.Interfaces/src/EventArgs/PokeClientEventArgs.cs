/*
 * Pairs an account with a message text for a poke event.
 */
using System;
using IxneVia.BL.Interfaces.ObjectModel;

namespace IxneVia.BL.Interfaces.EventArgs
{
    public class PokeClientEventArgs : System.EventArgs
    {
        public ICSAccount Account { get; set; }
        public string Message { get; set; }
    }
}
