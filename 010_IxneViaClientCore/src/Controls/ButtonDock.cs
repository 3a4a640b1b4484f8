using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;

namespace IxneVia.Client.Core.Controls
{
    /// <summary>
    /// A button of the dock: one app (or built-in app); clicking it launches the app. Its Name is
    /// the key the dock buttons manager finds it by, e.g. "Extension_" plus the app's id.
    /// </summary>
    public class ButtonDock : Button
    {
        public static readonly DependencyProperty EnableIconOpacityMaskProperty =
            DependencyProperty.Register("EnableIconOpacityMask", typeof(bool), typeof(ButtonDock), new PropertyMetadata(false));

        /// <summary>
        /// Whether the button's icon is drawn through the dock's opacity mask.
        /// </summary>
        public bool EnableIconOpacityMask
        {
            get { return (bool)GetValue(EnableIconOpacityMaskProperty); }
            set { SetValue(EnableIconOpacityMaskProperty, value); }
        }

        /// <summary>
        /// Clicks the button from code, as if the user did.
        /// </summary>
        public void SimulateClickEvent()
        {
            IInvokeProvider invoker = new ButtonAutomationPeer(this).GetPattern(PatternInterface.Invoke) as IInvokeProvider;
            invoker?.Invoke();
        }
    }
}
