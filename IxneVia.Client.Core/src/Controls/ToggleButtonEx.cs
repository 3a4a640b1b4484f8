/*
 * A Button, not a ToggleButton, with its own IsChecked state that a click flips only while
 * IsTogglingEnabled is true. Both bool properties are registered without metadata and default to
 * false, so the control acts as a plain button until toggling is enabled. The static constructor
 * also overrides the default style key.
 */
namespace IxneVia.Client.Core.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public class ToggleButtonEx : Button
    {
        private static readonly Type s_thisType;

        public ToggleButtonEx()
        {
        }

        static ToggleButtonEx()
        {
            s_thisType = typeof(ToggleButtonEx);

           // No metadata, so there is no change callback, and values set from outside are not
           // checked against IsTogglingEnabled.
           IsCheckedProperty = DependencyProperty.Register(nameof(IsChecked),
                                                                  typeof(bool),
                                                                  s_thisType);
           
           IsTogglingEnabledProperty = DependencyProperty.Register(nameof(IsTogglingEnabled),
                                                                           typeof(bool),
                                                                           s_thisType);
            
            // Looks up the default style keyed by ToggleButtonEx rather than the Button style.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ToggleButtonEx), new FrameworkPropertyMetadata(typeof(ToggleButtonEx)));
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public bool IsTogglingEnabled
        {
            get { return (bool)GetValue(IsTogglingEnabledProperty); }
            set { SetValue(IsTogglingEnabledProperty, value); }
        }

        protected override void OnClick()
        {
            // Click handlers and any command run inside base.OnClick, before the flip, so they see
            // the old IsChecked value.
            base.OnClick();

            if (IsTogglingEnabled)
            {
                // Example: when IsChecked is false and toggling is enabled, a click makes it true.
                // With toggling disabled, it stays false.
                IsChecked = !IsChecked;
            }
        }

        public static readonly DependencyProperty IsCheckedProperty;

        public static readonly DependencyProperty IsTogglingEnabledProperty;
    }
}
