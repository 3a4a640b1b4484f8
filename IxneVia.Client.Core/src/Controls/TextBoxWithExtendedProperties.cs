using System.Windows.Controls;

namespace IxneVia.Client.Core.Controls
{
    /// <summary>
    /// A TextBox whose input can be reset, as a message box does for its input box.
    /// </summary>
    public class TextBoxWithExtendedProperties : TextBox
    {
        /// <summary>
        /// Clears the input.
        /// </summary>
        public void ResetInputText()
        {
            Clear();
        }
    }
}
