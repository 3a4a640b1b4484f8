/*
 * Eight window states with Normal as the zero default, including three separate minimized variants
 * beside Minimized.
 */
using ODK = global::Ixnevia.ODK.Common.ODKv2API;

namespace IxneVia.Client.Core.Windows
{
    public enum eOWWindowState
    {
        Normal,
        Minimized,
        Maximized,
        Hidden,
        Closed,
        BackMinimized,
        FullScreenMinimized,
        RedockMinimized
    }
}
