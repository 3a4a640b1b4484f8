/*
 * Lets XAML move focus to an element when a bool attached property changes or when the element
 * becomes visible. Each property does its work in its change callback and keeps no state beyond
 * the event subscriptions it adds. ForceFocusAfterElementInitialized defers Focus through the
 * dispatcher, while the other properties call Focus or Keyboard.Focus at once.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace IxneVia.Client.Core.AttachedProperties
{
    public class HandleFocusProperties
    {
        private static readonly Type s_ThisType = typeof(HandleFocusProperties);

        #region ForceFocusAfterElementInitialized Property

        public static readonly DependencyProperty
            ForceFocusAfterElementInitializedProperty =
            DependencyProperty.RegisterAttached("ForceFocusAfterElementInitialized", typeof(bool), s_ThisType,
             new PropertyMetadata(GetForceFocusAfterElementInitialized_Changed));

        public static bool GetForceFocusAfterElementInitialized(DependencyObject obj)
        {
            return (bool)obj.GetValue(ForceFocusAfterElementInitializedProperty);
        }

        public static void SetForceFocusAfterElementInitialized(DependencyObject obj, bool value)
        {
            obj.SetValue(ForceFocusAfterElementInitializedProperty, value);
        }

        private static void GetForceFocusAfterElementInitialized_Changed(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // Only a change to true acts; setting the value back to false queues nothing.
            if ((bool)e.NewValue)
            {
                UIElement element = d as UIElement;
                if (element != null)
                {
                    // Queued at Input priority on the current thread's dispatcher, so Focus runs
                    // after the property set returns and after any queued work of higher priority,
                    // such as Loaded, Render and DataBind work.
                    Dispatcher.CurrentDispatcher.BeginInvoke((Action) (() =>
                    {
                        element.Focus();
                    }), DispatcherPriority.Input);
                }
            }
        }

        #endregion ForceFocusAfterElementInitialized Property

        #region GetFocusOnVisibilityChanged Property

        public static readonly DependencyProperty
            GetFocusOnVisibilityChangedProperty =
            DependencyProperty.RegisterAttached("GetFocusOnVisibilityChanged", typeof(bool), s_ThisType,
            new PropertyMetadata(GetFocusOnVisibilityChanged_Changed));

        public static bool GetGetFocusOnVisibilityChanged(DependencyObject obj)
        {
            return (bool)obj.GetValue(GetFocusOnVisibilityChangedProperty);
        }

        public static void SetGetFocusOnVisibilityChanged(DependencyObject obj, bool value)
        {
            obj.SetValue(GetFocusOnVisibilityChangedProperty, value);
        }

        private static void GetFocusOnVisibilityChanged_Changed(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // Only a change to true subscribes; a later change to false does not touch the
            // subscription.
            if ((bool)e.NewValue)
            {
                initializeGetFocusOnVisibilityChangedLogic(d);
            }
        }

        private static void initializeGetFocusOnVisibilityChangedLogic(DependencyObject d)
        {
            UIElement sender = d as UIElement;
            if (sender != null)
            {
                sender.IsVisibleChanged += sender_IsVisibleChanged;
            }
        }

        /// <summary>
        /// Focus is requested only when the element turns visible; becoming hidden does nothing.
        /// </summary>
        private static void sender_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                UIElement element = sender as UIElement;
                if (element != null)
                {
                    element.Focus();
                }
            }
        }

        #endregion GetFocusOnVisibilityChanged Property

        #region SetKeyboardFocus Property

        public static readonly DependencyProperty SetKeyboardFocusProperty =
            DependencyProperty.RegisterAttached("SetKeyboardFocus", typeof(bool), s_ThisType,
            new PropertyMetadata(handleSetKeyboardFocus_PropertyChanged));

        public static bool GetSetKeyboardFocus(DependencyObject obj)
        {
            return (bool)obj.GetValue(SetKeyboardFocusProperty);
        }

        public static void SetSetKeyboardFocus(DependencyObject obj, bool value)
        {
            obj.SetValue(SetKeyboardFocusProperty, value);
        }

        /// <summary>
        /// Runs on every change, to true or to false, so either change moves keyboard focus to d.
        /// The only filter is the IInputElement check.
        /// </summary>
        private static void handleSetKeyboardFocus_PropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            if (d != null && d is IInputElement)
            {
                Keyboard.Focus((IInputElement)d);
            }
        }

        #endregion SetKeyboardFocus Property

        #region IsFocused Attached Property

        /// <summary>
        /// The default of false means the first true setting counts as a change and focuses the
        /// element.
        /// </summary>
        public static readonly DependencyProperty IsFocusedProperty =
            DependencyProperty.RegisterAttached("IsFocused", typeof(bool), s_ThisType,
             new UIPropertyMetadata(false, OnIsFocusedPropertyChanged));

        public static bool GetIsFocused(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsFocusedProperty);
        }

        public static void SetIsFocused(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFocusedProperty, value);
        }

        /// <summary>
        /// Acts only on a change to true, so focusing the same element again needs the value to go
        /// back to false first. The cast expects d to be a UIElement.
        /// </summary>
        private static void OnIsFocusedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                ((UIElement)d).Focus();
            }
        }

        #endregion IsFocused Attached Property
    }
}
