/*
 * Struct with one option for stopping a find: whether to clear the selection.
 */
namespace IxneVia.Client.Core.ViewModels.Browser
{
    public struct StopFindParameters
    {
        public bool ClearSelection;
    }
}
