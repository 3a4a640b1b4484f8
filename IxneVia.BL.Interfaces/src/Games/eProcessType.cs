/*
 * Game and its alias GameProcess are 0, so HasFlag(Game) is true for every value.
 */
using System;

namespace IxneVia.BL.Interfaces.Games
{
    [Flags]
    public enum eProcessType
    {
        Game        = 0x0,
        Launcher    = 0x1,
        Application = 0x2,
        HackGame    = 0x4,
        GameProcess = Game,
    }
}
