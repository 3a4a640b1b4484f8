/*
 * Declares a callback that receives the result chosen in a message box.
 */
using IxneVia.BL.Interfaces.Enums;
namespace IxneVia.BL.Interfaces.DataStructures
{
    public delegate void MessageBoxDelegate(MessageBoxResults i_MessageBoxResults);
}
