/*
 * Callback signatures for a window closing, an OK confirmation, a browser state change and a URL
 * change.
 */
using System;

namespace IxneVia.BL.Interfaces.EventArgs
{
    public delegate void WindowClosedCallback();

    public delegate void WindowOKCallback();

    public delegate void BrowserWindowStateChangedCallback(bool i_Cancelled);

    public delegate void BrowserWindowUrlChangedCallback(Uri i_Url);
}
