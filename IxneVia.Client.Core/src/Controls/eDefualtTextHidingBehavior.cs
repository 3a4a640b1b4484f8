/*
 * Enum of two hiding behaviors; Hidden, the first member, is the zero default.
 */
namespace IxneVia.Client.Core.Controls
{
    public enum eDefualtTextHidingBehavior
    {
        Hidden,
        Collapsed,
    }
}
