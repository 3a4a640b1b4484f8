/*
 * Five expansion stages; Initial is the zero default.
 */
namespace IxneVia.Client.Core.Windows.Dock
{
    public enum eDockExpansionState
    {
        Initial,
        Compact,
        Regular,
        Expanded,
        UnDocked,
    }
}
