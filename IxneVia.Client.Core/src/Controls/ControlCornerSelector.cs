using System.Windows.Controls;

namespace IxneVia.Client.Core.Controls
{
    /// <summary>
    /// Picks the screen corner an in-game monitor is shown in; a click reports the choice.
    /// </summary>
    public class ControlCornerSelector : Button
    {
    }
}
