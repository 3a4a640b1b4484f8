/*
 * Defines a WPF control with no behaviour of its own: it only stores styles, margins, visibilities
 * and flags for its template to bind to. The static constructor registers all fifteen dependency
 * properties against s_ThisType and redirects the default style key to this type. Each CLR
 * property just forwards to GetValue or SetValue. No callbacks, coercion or validation are
 * attached to any of them, so nothing here reacts when a value changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace IxneVia.Client.Core.Controls
{
    public class ControlIMBuddy : Control
    {
        /// <summary>
        /// Assigned first in the static constructor because every Register call passes it as the
        /// owner type. Register rejects a null owner type, so any new registration must come after
        /// this assignment.
        /// </summary>
        private static readonly Type s_ThisType;

        public static readonly DependencyProperty OnlineStatusIndicatorStyleProperty;

        public static readonly DependencyProperty StatusIconMarginProperty;

        public static readonly DependencyProperty CurrentlyPlayingMarginProperty;

        public static readonly DependencyProperty DisplayNameMarginProperty;

        public static readonly DependencyProperty MoodTextMarginProperty;

        public static readonly DependencyProperty AvatarMarginProperty;

        public static readonly DependencyProperty ButtonCallStyleProperty;

        public static readonly DependencyProperty ButtonHangupStyleProperty;

        public static readonly DependencyProperty ButtonsCallAndHangupVisibilityProperty;

        public static readonly DependencyProperty ButtonChatStyleProperty;

        public static readonly DependencyProperty ButtonChatVisibilityProperty;

        public static readonly DependencyProperty IsCurrentlyPlayingProperty;

        public static readonly DependencyProperty IsCurrentlyStreamingProperty;

        public static readonly DependencyProperty IsTeamSpeakInstalledProperty;

        public static readonly DependencyProperty ShowTeamSpeakIndicationProperty;

        /// <summary>
        /// Runs once, before the type is first used. Each Register call must use a name not already
        /// registered for this owner, or it throws and the type fails to initialize. Each name
        /// string must match its CLR property name for XAML and bindings by name to resolve it.
        /// </summary>
        static ControlIMBuddy()
        {
            s_ThisType = typeof( ControlIMBuddy );

            // Style-typed properties have no default, so OnlineStatusIndicatorStyle,
            // ButtonCallStyle, ButtonHangupStyle and ButtonChatStyle read as null until they are
            // set.
            OnlineStatusIndicatorStyleProperty = DependencyProperty.Register( "OnlineStatusIndicatorStyle", typeof( Style ), s_ThisType );
            // Thickness is a struct, so these five margins start as a zero Thickness (0,0,0,0)
            // until set.
            StatusIconMarginProperty = DependencyProperty.Register( "StatusIconMargin", typeof( Thickness ), s_ThisType );
            CurrentlyPlayingMarginProperty = DependencyProperty.Register( "CurrentlyPlayingMargin", typeof( Thickness ), s_ThisType );
            DisplayNameMarginProperty = DependencyProperty.Register( "DisplayNameMargin", typeof( Thickness ), s_ThisType );
            MoodTextMarginProperty = DependencyProperty.Register( "MoodTextMargin", typeof( Thickness ), s_ThisType );
            AvatarMarginProperty = DependencyProperty.Register( "AvatarMargin", typeof( Thickness ), s_ThisType );

            ButtonCallStyleProperty = DependencyProperty.Register( "ButtonCallStyle", typeof( Style ), s_ThisType );
            ButtonHangupStyleProperty = DependencyProperty.Register( "ButtonHangupStyle", typeof( Style ), s_ThisType );
            // Visibility's zero member is Visible, so this property and ButtonChatVisibility start
            // as Visible unless a caller or style sets Collapsed or Hidden.
            ButtonsCallAndHangupVisibilityProperty = DependencyProperty.Register( "ButtonsCallAndHangupVisibility", typeof( Visibility ), s_ThisType );

            ButtonChatStyleProperty = DependencyProperty.Register( "ButtonChatStyle", typeof( Style ), s_ThisType );
            ButtonChatVisibilityProperty = DependencyProperty.Register( "ButtonChatVisibility", typeof( Visibility ), s_ThisType );

            // The four bool flags start false. Nothing in this class keeps them consistent with
            // one another: for example, setting IsCurrentlyStreaming to true leaves
            // IsCurrentlyPlaying unchanged.
            IsCurrentlyPlayingProperty = DependencyProperty.Register( "IsCurrentlyPlaying", typeof( bool ), s_ThisType );
            IsCurrentlyStreamingProperty = DependencyProperty.Register( "IsCurrentlyStreaming", typeof( bool ), s_ThisType );


            IsTeamSpeakInstalledProperty = DependencyProperty.Register( "IsTeamSpeakInstalled", typeof( bool ), s_ThisType );
            ShowTeamSpeakIndicationProperty = DependencyProperty.Register( "ShowTeamSpeakIndication", typeof( bool ), s_ThisType );


            // WPF looks up the default style keyed by typeof(ControlIMBuddy). Subclasses inherit
            // this metadata unless they override it again.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata( typeof( ControlIMBuddy ), new FrameworkPropertyMetadata( typeof( ControlIMBuddy ) ) );
        }

        /// <summary>
        /// Every wrapper only forwards to GetValue or SetValue. XAML and bindings call those
        /// methods directly, so logic added inside a wrapper would not run for values set from
        /// markup.
        /// </summary>
        public Style OnlineStatusIndicatorStyle
        {
            get { return (Style)GetValue( OnlineStatusIndicatorStyleProperty ); }
            set { SetValue( OnlineStatusIndicatorStyleProperty, value ); }
        }

        public Thickness StatusIconMargin
        {
            get { return (Thickness)GetValue( StatusIconMarginProperty ); }
            set { SetValue( StatusIconMarginProperty, value ); }
        }

        public Thickness CurrentlyPlayingMargin
        {
            get { return (Thickness)GetValue( CurrentlyPlayingMarginProperty ); }
            set { SetValue( CurrentlyPlayingMarginProperty, value ); }
        }

        public Thickness DisplayNameMargin
        {
            get { return (Thickness)GetValue( DisplayNameMarginProperty ); }
            set { SetValue( DisplayNameMarginProperty, value ); }
        }

        public Thickness MoodTextMargin
        {
            get { return (Thickness)GetValue( MoodTextMarginProperty ); }
            set { SetValue( MoodTextMarginProperty, value ); }
        }

        public Thickness AvatarMargin
        {
            get { return (Thickness)GetValue( AvatarMarginProperty ); }
            set { SetValue( AvatarMarginProperty, value ); }
        }

        public Style ButtonCallStyle
        {
            get { return (Style)GetValue( ButtonCallStyleProperty ); }
            set { SetValue( ButtonCallStyleProperty, value ); }
        }

        public Style ButtonHangupStyle
        {
            get { return (Style)GetValue( ButtonHangupStyleProperty ); }
            set { SetValue( ButtonHangupStyleProperty, value ); }
        }

        /// <summary>
        /// SetValue stores a local value, which outranks style setters for this property. If a
        /// one-way binding is in place, the local value replaces that binding.
        /// </summary>
        public Visibility ButtonsCallAndHangupVisibility
        {
            get { return (Visibility)GetValue( ButtonsCallAndHangupVisibilityProperty ); }
            set { SetValue( ButtonsCallAndHangupVisibilityProperty, value ); }
        }

        public Style ButtonChatStyle
        {
            get { return (Style)GetValue( ButtonChatStyleProperty ); }
            set { SetValue( ButtonChatStyleProperty, value ); }
        }

        public Visibility ButtonChatVisibility
        {
            get { return (Visibility)GetValue( ButtonChatVisibilityProperty ); }
            set { SetValue( ButtonChatVisibilityProperty, value ); }
        }

        /// <summary>
        /// The unboxing cast matches the registered bool type. When nothing has been set, GetValue
        /// returns false.
        /// </summary>
        public bool IsCurrentlyPlaying
        {
            get { return (bool)GetValue( IsCurrentlyPlayingProperty ); }
            set { SetValue( IsCurrentlyPlayingProperty, value ); }
        }


        public bool IsCurrentlyStreaming
        {
            get { return (bool)GetValue( IsCurrentlyStreamingProperty ); }
            set { SetValue( IsCurrentlyStreamingProperty, value ); }
        }

        public bool IsTeamSpeakInstalled
        {
            get { return (bool)GetValue( IsTeamSpeakInstalledProperty ); }
            set { SetValue( IsTeamSpeakInstalledProperty, value ); }
        }

        public bool ShowTeamSpeakIndication
        {
            get { return (bool)GetValue( ShowTeamSpeakIndicationProperty ); }
            set { SetValue( ShowTeamSpeakIndicationProperty, value ); }
        }


    }
}
