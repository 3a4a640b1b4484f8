using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using IxneVia.Client.Core.ViewModels;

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
        /// The store's view of the app while the store installs or removes it through this button.
        /// </summary>
        public AddOnViewModel MarketplaceAddOnViewModel { get; set; }

        /// <summary>
        /// Whether the button's install progress follows a real download (Operational) or is only
        /// shown (Simulated, for an app the store installs at once).
        /// </summary>
        public eDockButtonPreloaderSource PreloaderSource { get; set; }

        /// <summary>
        /// Raised when the shown (simulated) install progress of a button put in the dock ended.
        /// </summary>
        public event EventHandler SimulatedPreloaderAnimationCompleted;

        /// <summary>
        /// Raised when the button's removal from the dock ended.
        /// </summary>
        public event EventHandler RemovingIndicationCompleted;

        internal void OnAddedToDock()
        {
            if (PreloaderSource == eDockButtonPreloaderSource.Simulated)
            {
                PreloaderSource = eDockButtonPreloaderSource.Operational;
                SimulatedPreloaderAnimationCompleted?.Invoke(this, EventArgs.Empty);
            }
        }

        internal void OnRemovedFromDock()
        {
            RemovingIndicationCompleted?.Invoke(this, EventArgs.Empty);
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
