/*
 * Code-behind for a file dialog window that passes list view selection changes to the
 * FileDialogViewModel set as that list view's DataContext.
 */
using IxneVia.Client.Core.ViewModels.FileDialog;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace IxneVia.Client.Core.Windows
{
    [SuppressMessage("Style", "IDE0001:Simplify Names", Justification = "<Pending>")]
    public partial class WindowFileDialog : WindowBase
    {
        public WindowFileDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The null-conditional call skips forwarding when the list view's DataContext is not a
        /// FileDialogViewModel.
        /// </summary>
        [SuppressMessage("Style", "IDE0011: Add braces", Justification = "<Pending>")]
        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((sender as ListView).DataContext as FileDialogViewModel)
                ?.OnSelectedFileSystemObjectsChanged(e);
        }
    }
}
