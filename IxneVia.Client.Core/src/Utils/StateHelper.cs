/*
 * Lets markup drive visual states through the attached string property State: each non-null new
 * value is handed to VisualStateManager as the name of the state to go to, with transitions.
 */
using System.Windows;
using System.Windows.Controls;

namespace IxneVia.Client.Core.Utils
{
    public class StateHelper
    {
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.RegisterAttached("State", typeof(string), typeof(StateHelper), new UIPropertyMetadata(null, StateChanged));

        public static string GetState(DependencyObject target)
        {
            return (string)target.GetValue(StateProperty);
        }

        public static void SetState(DependencyObject target, string value)
        {
            target.SetValue(StateProperty, value);
        }

        internal static void StateChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            if (args.NewValue != null)
            {
                // The cast throws if State is set on anything that is not a Control.
                VisualStateManager.GoToState((Control)target, args.NewValue.ToString(), true);
            }
        }
    }
}
