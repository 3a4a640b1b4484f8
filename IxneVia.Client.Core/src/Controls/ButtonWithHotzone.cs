using System.Windows.Controls;

namespace IxneVia.Client.Core.Controls
{
    /// <summary>
    /// A button whose style gives it a click area larger than what it draws.
    /// </summary>
    public class ButtonWithHotzone : Button
    {
    }
}
