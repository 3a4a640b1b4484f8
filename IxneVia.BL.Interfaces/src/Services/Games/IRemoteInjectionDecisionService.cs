/*
 * Decides per game ID, optionally by client version, whether overlay injection is allowed and
 * whether IsForceOOPO holds; one overload also returns a minimum version string by ref.
 */
using System;

namespace IxneVia.BL.Interfaces.Services.Games
{
    public  interface IRemoteInjectionDecisionService
    {
        int UpdateIntervalMS { get; set; }

        bool AllowGameOverlayInjection(int gameId, Version clientVersion = null);
        bool AllowGameOverlayInjection(int gameId,Version clientVersion,ref string minVersion);
        bool IsForceOOPO(int gameId, Version clientVersion = null);
    }
}
