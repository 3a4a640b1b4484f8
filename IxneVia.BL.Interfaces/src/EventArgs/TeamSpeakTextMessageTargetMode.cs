/*
 * Text message targets start at Client = 1, so Channel is 2, Server 3 and Max 4; no name has 0.
 */
using System;

namespace IxneVia.BL.Interfaces.EventArgs
{
    public enum TeamSpeakTextMessageTargetMode
    {
        Client = 1,
        Channel,
        Server,

        Max
    }
}
