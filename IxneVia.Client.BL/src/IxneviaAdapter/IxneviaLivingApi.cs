/*
 * Declares a callback type that reports a game, its check-in count and whether the query failed.
 */
using System.Security.Policy;
using Newtonsoft.Json;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.CommonUtils;
using IxneVia.BL.Interfaces.Games;

namespace IxneVia.Client.BL.IxneviaAdapter
{
    public delegate void QueryCheckInsCallBack( GameInfo i_Game, int i_CheckinCount, bool i_Failed );
}
