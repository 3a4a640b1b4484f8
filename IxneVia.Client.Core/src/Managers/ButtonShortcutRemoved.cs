/*
 * Event delegate for a removed button shortcut, taking a sender and event arguments.
 */
using System;

namespace IxneVia.Client.Core.Managers
{
    public delegate void ButtonShortcutRemoved(Object sender, ButtonShortcutRemovedEventArgs e);
}
