using System.Windows.Controls;

namespace IxneVia.Client.Core.Controls
{
    /// <summary>
    /// The tab control of the chat window, one tab per chat room.
    /// </summary>
    public class TabControlExtended : TabControl
    {
    }
}
