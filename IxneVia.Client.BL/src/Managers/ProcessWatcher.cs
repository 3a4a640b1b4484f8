/*
 * Defines delegates for deciding an unknown process's usage, for reporting a game left uninjected
 * because of a black list entry, and for process state changes.
 */
using System;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.BL.ObjectModel;
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.CommonUtils;

namespace IxneVia.Client.BL.Managers
{
    public delegate eProcessUsageValue DecideUnknownProcess(OWProcessInfo i_ProcessInfo);
    public delegate void NoInjectionDueToBlackListHandler(GameInfo i_Info, BlackListItem i_Item);

    public delegate void ProcessStateChanged(OWProcessInfo i_ProcessInfo, eProcessStateValue i_ProcessState);

    /// <summary>
    /// Each value is a distinct bit, so DontInject | ShowMessageOnGameStart combines to 0x3.
    /// </summary>
    [Flags]
    public enum eBlackListFlag
    {
        None                        = 0x0,
        DontInject                  = 0x1,
        ShowMessageOnGameStart      = 0x2,
        ShowMessageOnProcessStart   = 0x4
    }
}
