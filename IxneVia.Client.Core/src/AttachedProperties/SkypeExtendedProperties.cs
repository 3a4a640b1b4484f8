/*
 * Registers an attached dependency property that stores an eClientAttachmentStatus value on any
 * WPF element, with typed static get and set accessors for use from XAML or code.
 */
using IxneVia.BL.Interfaces.Enums;
using System;
using System.Windows;

namespace IxneVia.Client.Core.AttachedProperties
{
    public class SkypeExtendedProperties
    {
        private static readonly Type s_ThisType = typeof(SkypeExtendedProperties);
        /// <summary>
        /// No metadata is given, so an element that was never set reads back the enum's default
        /// value.
        /// </summary>
        public static readonly DependencyProperty SkypeAttachmentStatusProperty = DependencyProperty.RegisterAttached("SkypeAttachmentStatus", typeof(eClientAttachmentStatus), s_ThisType);

        public static eClientAttachmentStatus GetSkypeAttachmentStatus(DependencyObject obj)
        {
            return (eClientAttachmentStatus)obj.GetValue(SkypeAttachmentStatusProperty);
        }

        public static void SetSkypeAttachmentStatus(DependencyObject obj, eClientAttachmentStatus value)
        {
            obj.SetValue(SkypeAttachmentStatusProperty, value);
        }
    }
}
