/*
 * Defines a WPF control that holds a single eClientAttachmentStatus value for its template to
 * show. The static constructor registers that dependency property and redirects the default style
 * key, so WPF looks up the style keyed by this type.
 */
using IxneVia.BL.Interfaces.Enums;
using System;
using System.Windows;
using System.Windows.Controls;

namespace IxneVia.Client.Core.Controls
{
    public class ControlSkypeAttachmentStatusScreen : Control
    {
        private static readonly Type s_ThisType;
        public static readonly DependencyProperty SkypeAttachmentStatusProperty;

        static ControlSkypeAttachmentStatusScreen()
        {
            s_ThisType = typeof( ControlSkypeAttachmentStatusScreen );

            // Registered without metadata, so SkypeAttachmentStatus starts at the zero value of
            // eClientAttachmentStatus.
            SkypeAttachmentStatusProperty = DependencyProperty.Register( "SkypeAttachmentStatus", typeof( eClientAttachmentStatus ), s_ThisType );

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata( typeof( ControlSkypeAttachmentStatusScreen ), new FrameworkPropertyMetadata( typeof( ControlSkypeAttachmentStatusScreen ) ) );
        }

        public eClientAttachmentStatus SkypeAttachmentStatus
        {
            get { return (eClientAttachmentStatus)GetValue( SkypeAttachmentStatusProperty ); }
            set { SetValue( SkypeAttachmentStatusProperty, value ); }
        }
    }
}
