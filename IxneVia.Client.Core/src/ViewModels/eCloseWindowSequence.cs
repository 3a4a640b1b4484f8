/*
 * Two closing choices; Hide is the zero default.
 */
namespace IxneVia.Client.Core.ViewModels
{
    public enum eCloseWindowSequence
    {
        Hide,
        Close,
    }
}
