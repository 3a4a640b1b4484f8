/*
 * Picks file or folder selection; File is the zero default.
 */
namespace IxneVia.Client.Core.ViewModels.FileDialog
{
    public enum PathSelectionDialogMode
    {
        File,
        Folder,
    }
}
