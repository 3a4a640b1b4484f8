/*
 * PasswordBox.Password is not a dependency property, so it cannot be bound or used in a trigger.
 * Setting AttachToPasswordHasValue subscribes to PasswordChanged, and each change then writes
 * whether the box holds any text into the bindable PasswordHasValue flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace IxneVia.Client.Core.AttachedProperties
{
    public class PasswordExtendedProperties
    {
        private readonly static Type s_ThisType = typeof(PasswordExtendedProperties);

        /// <summary>
        /// Stays false until the first PasswordChanged event after the handler has been attached.
        /// </summary>
        public static readonly DependencyProperty PasswordHasValueProperty =
            DependencyProperty.RegisterAttached("PasswordHasValue", typeof(Boolean), s_ThisType);

        /// <summary>
        /// Any change of this flag runs the subscribing callback.
        /// </summary>
        public static readonly DependencyProperty AttachToPasswordHasValueProperty =
            DependencyProperty.RegisterAttached("AttachToPasswordHasValue", typeof(Boolean), s_ThisType, new FrameworkPropertyMetadata(false, onAttachToPasswordHasValueChanged));



        public static Boolean GetPasswordHasValue(DependencyObject obj)
        {
            return (Boolean)obj.GetValue(PasswordHasValueProperty);
        }

        public static void SetPasswordHasValue(DependencyObject obj, Boolean value)
        {
            obj.SetValue(PasswordHasValueProperty, value);
        }

        public static Boolean GetAttachToPasswordHasValue(DependencyObject obj)
        {
            return (Boolean)obj.GetValue(AttachToPasswordHasValueProperty);
        }

        public static void SetAttachToPasswordHasValue(DependencyObject obj, Boolean value)
        {
            obj.SetValue(AttachToPasswordHasValueProperty, value);
        }

        /// <summary>
        /// Adds the handler on every change, whether to true or to false. A target that is not a
        /// PasswordBox makes the cast null and throws.
        /// </summary>
        private static void onAttachToPasswordHasValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as PasswordBox).PasswordChanged += passwordChanged;
        }

        private static void passwordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;
            // A null or empty password sets the flag to false.
            if (passwordBox != null && !String.IsNullOrEmpty(passwordBox.Password))
            {
                PasswordExtendedProperties.SetPasswordHasValue(passwordBox, true);
            }
            else
            {
                PasswordExtendedProperties.SetPasswordHasValue(passwordBox, false);
            }
        }
    }
}
