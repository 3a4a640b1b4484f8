using System.Windows.Controls;

namespace IxneVia.Client.Core.Controls
{
    /// <summary>
    /// The product logo, drawn by its style.
    /// </summary>
    public class ControlIxneviaLogo : Control
    {
    }
}
