/*
 * Two attached properties for text elements: IsSubtitle is a plain flag that nothing here reads,
 * and BindableRunText copies its value into Run.Text whenever it changes, so a Run's text can be
 * fed through a binding on this property.
 */
using System;
using System.Windows;
using System.Windows.Documents;

namespace IxneVia.Client.Core.AttachedProperties
{
    public class ExtendedTextProperties
    {
        private readonly static Type s_ThisType = typeof(ExtendedTextProperties);

        /// <summary>
        /// Plain bool with the default of false and no callback; it only carries a value for styles
        /// or triggers to read.
        /// </summary>
        public static readonly DependencyProperty IsSubtitleProperty =
            DependencyProperty.RegisterAttached("IsSubtitle", typeof(Boolean), s_ThisType);

        /// <summary>
        /// The callback pushes each new value into the target Run.
        /// </summary>
        public static readonly DependencyProperty BindableRunTextProperty =
            DependencyProperty.RegisterAttached("BindableRunText", typeof(String), s_ThisType,
            new PropertyMetadata(bindableRunTextChanged));



        public static Boolean GetIsSubtitle(DependencyObject obj)
        {
            return (Boolean)obj.GetValue(IsSubtitleProperty);
        }

        public static void SetIsSubtitle(DependencyObject obj, Boolean value)
        {
            obj.SetValue(IsSubtitleProperty, value);
        }

        public static String GetBindableRunText(DependencyObject obj)
        {
            return (string)obj.GetValue(BindableRunTextProperty);
        }

        public static void SetBindableRunText(DependencyObject obj, string value)
        {
            obj.SetValue(BindableRunTextProperty, value);
        }

        /// <summary>
        /// Fires only on a change, so setting the same string again does nothing. A target that is
        /// not a Run makes the cast null and throws NullReferenceException, and a non-string value
        /// sets Text to null.
        /// </summary>
        private static void bindableRunTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Run).Text = e.NewValue as String;
        }
    }
}
