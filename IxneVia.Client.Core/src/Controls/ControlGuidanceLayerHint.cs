using System.Windows.Controls;

namespace IxneVia.Client.Core.Controls
{
    /// <summary>
    /// A hint of the guidance layer pointing the user at a part of a window.
    /// </summary>
    public class ControlGuidanceLayerHint : ContentControl
    {
    }
}
