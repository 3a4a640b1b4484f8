/*
 * Down is 0x100 and Up is 0x101, with Description texts down and up.
 */
using System.ComponentModel;

namespace IxneVia.BL.Interfaces.Enums
{
    public enum eKeyState
    {
		[Description("down")]
		Down = 0x100,
        [Description("up")]
        Up   = 0x101
    }
}
