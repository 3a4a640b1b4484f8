/*
 * Defines a WPF control with no visuals of its own that holds two Visibility values for its
 * template to bind to. The static constructor registers both dependency properties and redirects
 * the default style key, so WPF looks up the theme style keyed by this type.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace IxneVia.Client.Core.Controls
{
    public class ControlCallParticipantControlPanel : Control
    {
        private static readonly Type s_ThisType;

        #region Dependency Properties

        public static readonly DependencyProperty ButtonAnswerVisibilityProperty;

        public static readonly DependencyProperty ButtonHangupVisibilityProperty;

        static ControlCallParticipantControlPanel()
        {
            s_ThisType = typeof( ControlCallParticipantControlPanel );

            // Both are registered without metadata, so each starts at default(Visibility), which
            // is Visible, and has no change callback.
            ButtonAnswerVisibilityProperty = DependencyProperty.Register( "ButtonAnswerVisibility", typeof( Visibility ), s_ThisType );
            ButtonHangupVisibilityProperty = DependencyProperty.Register( "ButtonHangupVisibility", typeof( Visibility ), s_ThisType );

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata( typeof( ControlCallParticipantControlPanel ), new FrameworkPropertyMetadata( typeof( ControlCallParticipantControlPanel ) ) );
        }
        
        #endregion

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        public Visibility ButtonAnswerVisibility
        {
            get { return (Visibility)GetValue( ButtonAnswerVisibilityProperty ); }
            set { SetValue( ButtonAnswerVisibilityProperty, value ); }
        }

        public Visibility ButtonHangupVisibility
        {
            get { return (Visibility)GetValue( ButtonHangupVisibilityProperty ); }
            set { SetValue( ButtonHangupVisibilityProperty, value ); }
        }

    }
}
