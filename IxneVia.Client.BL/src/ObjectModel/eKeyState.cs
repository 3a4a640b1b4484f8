/*
 * Key states take their numbers from eHookEvent's KeyDown and KeyUp, so a cast between the two
 * enums keeps the meaning.
 */
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.CommonTypes;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.CommonUtils.Utils;


namespace IxneVia.Client.BL.ObjectModel
{
    public enum eKeyState
    {
        Down = (int) eHookEvent.KeyDown,
        Up = (int) eHookEvent.KeyUp,
    }
}
