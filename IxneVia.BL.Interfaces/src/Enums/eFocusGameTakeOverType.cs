/*
 * Bit flags that combine: for example, ReleaseOnHidden | Foreground is 0x5. None means no bits are
 * set.
 */
using System;

namespace IxneVia.BL.Interfaces.Enums
{
    [Flags]
    public enum eFocusGameTakeOverType
    {
        None = 0x0,
        ReleaseOnHidden = 0x1,
        ReleaseOnLostFocus = 0x2,
        Foreground = 0x4,
        FullDeviceTakeover = 0x8
    }
}
