using System;

namespace IxneVia.Client.Core.Managers
{
    /// <summary>
    /// The event data of ButtonShortcutRemoved.
    /// </summary>
    public class ButtonShortcutRemovedEventArgs : EventArgs
    {
    }
}
