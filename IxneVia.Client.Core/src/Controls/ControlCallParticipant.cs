/*
 * Declares a call participant control whose avatar, panel style, talking flag and connecting flag
 * exist only as dependency properties for its style and template to bind to; the class has no
 * behavior of its own.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using IxneVia.BL.Interfaces;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.Core.Utils;
using IxneVia.Client.BL.ObjectModel;

namespace IxneVia.Client.Core.Controls
{
    public class ControlCallParticipant : Control
    {
        /// <summary>
        /// Field initializers run before the static constructor body, so this is already set when
        /// the properties below register against it.
        /// </summary>
        private static readonly Type s_ThisType = typeof(ControlCallParticipant);

        public static readonly DependencyProperty AvatarImageProperty;
        public static readonly DependencyProperty StyleParticipantControlPanelProperty;
        public static readonly DependencyProperty IsUserTalkingProperty;
        public static readonly DependencyProperty IsUserConnectingProperty;

        #region Dependency Properties

        public ImageSource AvatarImage { get { return (ImageSource)GetValue(AvatarImageProperty); } set { SetValue(AvatarImageProperty, value); } }
        public Style StyleParticipantControlPanel { get { return (Style)GetValue(StyleParticipantControlPanelProperty); } set { SetValue(StyleParticipantControlPanelProperty, value); } }
        public bool IsUserTalking { get { return (bool)GetValue(IsUserTalkingProperty); } set { SetValue(IsUserTalkingProperty, value); } }
        public bool IsUserConnecting { get { return (bool)GetValue(IsUserConnectingProperty); } set { SetValue(IsUserConnectingProperty, value); } }

        #endregion

        #region Initialization

        static ControlCallParticipant()
        {
            // Registered without metadata, so the image and style default to null and both flags
            // to false, with no change callbacks.
            AvatarImageProperty = DependencyProperty.Register("AvatarImage", typeof(ImageSource), s_ThisType);
            StyleParticipantControlPanelProperty = DependencyProperty.Register("StyleParticipantControlPanel", typeof(Style), s_ThisType);
            IsUserTalkingProperty = DependencyProperty.Register("IsUserTalking", typeof(bool), s_ThisType);
            IsUserConnectingProperty = DependencyProperty.Register("IsUserConnecting", typeof(bool), s_ThisType);

            // Makes WPF find this control's default style by its type.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ControlCallParticipant), new FrameworkPropertyMetadata(typeof(ControlCallParticipant)));
        }

        #endregion
    }
}
