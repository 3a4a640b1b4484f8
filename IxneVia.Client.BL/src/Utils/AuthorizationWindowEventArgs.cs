/*
 * Event data for an authorization window: it carries an OWTCPListener and a URL, both set after
 * construction.
 */
using System;

namespace IxneVia.Client.BL.Utils
{
    public class AuthorizationWindowEventArgs : EventArgs
    {
        public OWTCPListener OWTCPListener { get; set; }

        public string URL { get; set; }

        public AuthorizationWindowEventArgs() {}
    }
}
