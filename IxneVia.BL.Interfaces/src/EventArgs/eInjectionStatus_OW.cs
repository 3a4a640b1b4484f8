/*
 * Injection states; Injected comes first, so it is 0 and is also the default value.
 */
using System;

namespace IxneVia.BL.Interfaces.EventArgs
{
    public enum eInjectionStatus_OW
    {
        Injected,
        NotInjected,
        KeepNotify,
        Rejected,
        InjectedApplication
    }
}
