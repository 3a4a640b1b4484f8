/*
 * Detail attached to an injection status change; None (0) is the default.
 */
using System;

namespace IxneVia.BL.Interfaces.EventArgs
{
    public enum eInjectionStatusChangeInfo_OW
    {
        None = 0,
        WasInjectedBefore,
        Timeout,
    }
}
