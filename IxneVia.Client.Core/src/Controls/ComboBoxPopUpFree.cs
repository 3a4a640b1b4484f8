using System.Windows.Controls;

namespace IxneVia.Client.Core.Controls
{
    /// <summary>
    /// The combo box of the settings pages; its style lists the items without a separate popup
    /// window, so it works in the overlay.
    /// </summary>
    public class ComboBoxPopUpFree : ComboBox
    {
    }
}
