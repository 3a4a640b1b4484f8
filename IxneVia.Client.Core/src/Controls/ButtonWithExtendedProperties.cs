using System.Windows.Controls;

namespace IxneVia.Client.Core.Controls
{
    /// <summary>
    /// A Button that the client's attached properties (install state, ignored clicks) and styles
    /// target by type.
    /// </summary>
    public class ButtonWithExtendedProperties : Button
    {
    }
}
