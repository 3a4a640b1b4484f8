/*
 * Declares the logged-in user's display control as a set of style, text, margin and visibility
 * dependency properties with no logic. Nothing in the class reads them, so whatever they do is
 * decided entirely by the default style found through the type key, and by any bindings or setters
 * applied from outside.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IxneVia.Client.Core.Utils;
using IxneVia.BL.Interfaces;
using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core.Controls
{
    public class ControlIMLoggedInUser : Control
    {
        /// <summary>
        /// Initialized before the static constructor body runs, so every registration below
        /// receives a non-null owner type.
        /// </summary>
        private static readonly Type s_ThisType = typeof(ControlIMLoggedInUser);

        #region Dependency Properties

        public static readonly DependencyProperty OnlineStatusIndicatorStyleProperty;
        public static readonly DependencyProperty OnlineStatusSelectorStyleProperty;
        public static readonly DependencyProperty UseOnlineStatusSelectorInsteadOfIndicatorProperty;
        public static readonly DependencyProperty DisplayNameStyleProperty;
        public static readonly DependencyProperty StatusIconMarginProperty;
        public static readonly DependencyProperty MoodTextDefaultTextProperty;
        public static readonly DependencyProperty MoodTextVisibilityProperty;
        public static readonly DependencyProperty SecondaryTextVisibilityProperty;
        public static readonly DependencyProperty AvatarStyleProperty;

        public Style OnlineStatusIndicatorStyle { get { return (Style)GetValue(OnlineStatusIndicatorStyleProperty); } set { SetValue(OnlineStatusIndicatorStyleProperty, value); } }
        public Style OnlineStatusSelectorStyle { get { return (Style)GetValue(OnlineStatusSelectorStyleProperty); } set { SetValue(OnlineStatusSelectorStyleProperty, value); } }
        public bool UseOnlineStatusSelectorInsteadOfIndicator { get { return (bool)GetValue(UseOnlineStatusSelectorInsteadOfIndicatorProperty); } set { SetValue(UseOnlineStatusSelectorInsteadOfIndicatorProperty, value); } }
        public Style DisplayNameStyle { get { return (Style)GetValue(DisplayNameStyleProperty); } set { SetValue(DisplayNameStyleProperty, value); } }
        public Thickness StatusIconMargin { get { return (Thickness)GetValue(StatusIconMarginProperty); } set { SetValue(StatusIconMarginProperty, value); } }

        public string MoodTextDefaultText { get { return (string)GetValue(MoodTextDefaultTextProperty); } set { SetValue(MoodTextDefaultTextProperty, value); } }
        public Visibility MoodTextVisibility { get { return (Visibility)GetValue(MoodTextVisibilityProperty); } set { SetValue(MoodTextVisibilityProperty, value); } }
        public Visibility SecondaryTextVisibility { get { return (Visibility)GetValue(SecondaryTextVisibilityProperty); } set { SetValue(SecondaryTextVisibilityProperty, value); } }

        public Style AvatarStyle { get { return (Style)GetValue(AvatarStyleProperty); } set { SetValue(AvatarStyleProperty, value); } }

        #endregion

        #region Initialization

        static ControlIMLoggedInUser()
        {
            // Registered with no metadata: the four style properties and MoodTextDefaultText
            // default to null, and UseOnlineStatusSelectorInsteadOfIndicator to false.
            OnlineStatusIndicatorStyleProperty = DependencyProperty.Register("OnlineStatusIndicatorStyle", typeof(Style), s_ThisType);
            OnlineStatusSelectorStyleProperty = DependencyProperty.Register("OnlineStatusSelectorStyle", typeof(Style), s_ThisType);
            UseOnlineStatusSelectorInsteadOfIndicatorProperty = DependencyProperty.Register("UseOnlineStatusSelectorInsteadOfIndicator", typeof(bool), s_ThisType);
            DisplayNameStyleProperty = DependencyProperty.Register("DisplayNameStyle", typeof(Style), s_ThisType);
            // Without metadata, an unset StatusIconMargin is zero on all four sides.
            StatusIconMarginProperty = DependencyProperty.Register("StatusIconMargin", typeof(Thickness), s_ThisType);

            MoodTextDefaultTextProperty = DependencyProperty.Register("MoodTextDefaultText", typeof(string), s_ThisType);
            // Visibility defaults to Visible, its zero value, so both texts are shown unless a
            // style or binding sets Hidden or Collapsed.
            MoodTextVisibilityProperty = DependencyProperty.Register("MoodTextVisibility", typeof(Visibility), s_ThisType);
            SecondaryTextVisibilityProperty = DependencyProperty.Register("SecondaryTextVisibility", typeof(Visibility), s_ThisType);

            AvatarStyleProperty = DependencyProperty.Register("AvatarStyle", typeof(Style), s_ThisType);

            // Ties the control to the default style keyed by its own type, which supplies the
            // template using these properties.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ControlIMLoggedInUser), new FrameworkPropertyMetadata(typeof(ControlIMLoggedInUser)));
        }

        #endregion
    }
}
