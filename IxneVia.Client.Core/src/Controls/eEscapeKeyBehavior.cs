/*
 * Enum of four Escape-key behaviors; ClearText is the zero default.
 */
namespace IxneVia.Client.Core.Controls
{
    public enum eEscapeKeyBehavior
    {
        ClearText,
        RevertToTextBeforeLastEdit,
        SelectAll,
        NoInternalBehvaior,
    }
}
