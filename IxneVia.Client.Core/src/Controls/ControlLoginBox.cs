/*
 * Defines a templated login control that holds every value its template needs. These include
 * header content with templates, the login, cancel, continue and reconnect commands, error,
 * secondary and custom messages, and a set of separate pre-login error visibilities. Each field
 * initializer registers one dependency property against s_ThisType, and the CLR properties only
 * forward to GetValue and SetValue. The control's one piece of behaviour is OnApplyTemplate: once
 * the template tree exists, it finds the named password box and fills it with a stored auto-login
 * password from the data context's account service.
 */
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.Core.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace IxneVia.Client.Core.Controls
{
    public class ControlLoginBox : Control
    {
        /// <summary>
        /// Static field initializers run in textual order, so this field must stay above every
        /// Register call below. If it were moved beneath them, it would still be null when they
        /// run, Register would throw on the null owner type, and the type initializer would fail.
        /// </summary>
        private static readonly Type s_ThisType = typeof( ControlLoginBox );

        #region Dependency Properties

        /// <summary>
        /// Registered without metadata, so LoginState starts at the zero value of eViewLoginState
        /// and has no change callback. Anything that reacts to it has to bind to it or trigger on
        /// it.
        /// </summary>
        public static readonly DependencyProperty LoginStateProperty = DependencyProperty.Register(
            "LoginState",
            typeof( eViewLoginState ),
            s_ThisType );

        public static readonly DependencyProperty IconStyleProperty = DependencyProperty.Register(
            "IconStyle",
            typeof( Style ),
            s_ThisType );

        /// <summary>
        /// Header, account, password, error, secondary and custom message content are each an
        /// object/DataTemplate pair. This lets the template hand both to a content presenter as
        /// Content and ContentTemplate. The object may be a plain string or a data object.
        /// </summary>
        public static readonly DependencyProperty HeaderContentProperty = DependencyProperty.Register(
            "HeaderContent",
            typeof( object ),
            s_ThisType );

        public static readonly DependencyProperty HeaderContentTemplateProperty = DependencyProperty.Register(
            "HeaderContentTemplate",
            typeof( DataTemplate ),
            s_ThisType );

        public static readonly DependencyProperty AccountHeaderContentProperty = DependencyProperty.Register(
            "AccountHeaderContent",
            typeof( object ),
            s_ThisType );

        public static readonly DependencyProperty AccountHeaderContentTemplateProperty = DependencyProperty.Register(
            "AccountHeaderContentTemplate",
            typeof( DataTemplate ),
            s_ThisType );

        public static readonly DependencyProperty PasswordHeaderContentProperty = DependencyProperty.Register(
            "PasswordHeaderContent",
            typeof( object ),
            s_ThisType );

        public static readonly DependencyProperty PasswordHeaderContentTemplateProperty = DependencyProperty.Register(
            "PasswordHeaderContentTemplate",
            typeof( DataTemplate ),
            s_ThisType );

        /// <summary>
        /// Typed string with no default, so it starts null, not empty. The registered name keeps
        /// the spelling AcountTextBoxInput and must stay identical to the wrapper's name for
        /// bindings by name to find it.
        /// </summary>
        public static readonly DependencyProperty AcountTextBoxInputProperty = DependencyProperty.Register(
            "AcountTextBoxInput",
            typeof( string ),
            s_ThisType );

        public static readonly DependencyProperty LoginErrorContentProperty = DependencyProperty.Register(
            "LoginErrorContent",
            typeof( object ),
            s_ThisType );

        public static readonly DependencyProperty LoginErrorContentTemplateProperty = DependencyProperty.Register(
            "LoginErrorContentTemplate",
            typeof( DataTemplate ),
            s_ThisType );

        /// <summary>
        /// Every Visibility property in this class is registered without metadata, so each starts
        /// as Visible, the enum's zero member, until it is set to Collapsed or Hidden.
        /// </summary>
        public static readonly DependencyProperty LoginErrorVisibilityProperty = DependencyProperty.Register(
            "LoginErrorVisibility",
            typeof( Visibility ),
            s_ThisType );

        public static readonly DependencyProperty LoginButtonContentProperty = DependencyProperty.Register(
            "LoginButtonContent",
            typeof( object ),
            s_ThisType );

        public static readonly DependencyProperty LoginButtonStyleProperty = DependencyProperty.Register(
            "LoginButtonStyle",
            typeof( Style ),
            s_ThisType );

        /// <summary>
        /// The control never executes any of its commands itself; it only stores them. A command
        /// that is never set reads as null.
        /// </summary>
        public static readonly DependencyProperty LoginButtonCommandProperty = DependencyProperty.Register(
            "LoginButtonCommand",
            typeof( ICommand ),
            s_ThisType );

        public static readonly DependencyProperty CancelButtonVisibilityProperty = DependencyProperty.Register(
            "CancelButtonVisibility",
            typeof( Visibility ),
            s_ThisType );

        public static readonly DependencyProperty LoginButtonVisibilityProperty = DependencyProperty.Register(
            "LoginButtonVisibility",
            typeof( Visibility ),
            s_ThisType );

        public static readonly DependencyProperty CancelButtonCommandProperty = DependencyProperty.Register(
            "CancelButtonCommand",
            typeof( ICommand ),
            s_ThisType );

        public static readonly DependencyProperty ContinueButtonCommandProperty = DependencyProperty.Register(
           "ContinueButtonCommand",
           typeof( ICommand ),
           s_ThisType );

        public static readonly DependencyProperty CredentialsVisibilityProperty = DependencyProperty.Register(
            "CredentialsVisibility",
            typeof( Visibility ),
            s_ThisType );

        public static readonly DependencyProperty LogoAndTitleVisibilityProperty = DependencyProperty.Register(
            "LogoAndTitleVisibility",
            typeof( Visibility ),
            s_ThisType );

        public static readonly DependencyProperty SecondaryMessageContentProperty = DependencyProperty.Register(
            "SecondaryMessageContent",
            typeof( object ),
            s_ThisType );

        public static readonly DependencyProperty SecondaryMessageContentTemplateProperty = DependencyProperty.Register(
            "SecondaryMessageContentTemplate",
            typeof( DataTemplate ),
            s_ThisType );

        /// <summary>
        /// Typed with the eMessegeBoxIcon enum, so it starts at that enum's zero value.
        /// </summary>
        public static readonly DependencyProperty SecondaryMessageIconTypeProperty = DependencyProperty.Register(
            "SecondaryMessageIconType",
            typeof( eMessegeBoxIcon ),
            s_ThisType );

        public static readonly DependencyProperty SecondaryMessageVisibilityProperty = DependencyProperty.Register(
            "SecondaryMessageVisibility",
            typeof( Visibility ),
            s_ThisType );

        /// <summary>
        /// Registered as a separate property from SecondaryMessageVisibility. Nothing in this class
        /// combines the two, and both start as Visible.
        /// </summary>
        public static readonly DependencyProperty SecondaryMessageVisibilityOverrideProperty = DependencyProperty.Register(
            "SecondaryMessageVisibilityOverride",
            typeof( Visibility ),
            s_ThisType );

        public static readonly DependencyProperty CustomMessageStyleProperty = DependencyProperty.Register(
             "CustomMessageStyle",
             typeof( Style ),
             s_ThisType );

        public static readonly DependencyProperty CustomMessageContentProperty = DependencyProperty.Register(
            "CustomMessageContent",
            typeof( object ),
            s_ThisType );

        public static readonly DependencyProperty CustomMessageContentTemplateProperty = DependencyProperty.Register(
            "CustomMessageContentTemplate",
            typeof( DataTemplate ),
            s_ThisType );

        public static readonly DependencyProperty CustomMessageVisibilityProperty = DependencyProperty.Register(
            "CustomMessageVisibility",
            typeof( Visibility ),
            s_ThisType );

        /// <summary>
        /// Each pre-login error state has its own Visibility property. Nothing here makes them
        /// mutually exclusive: all start as Visible, and showing just one state means collapsing
        /// the others explicitly.
        /// </summary>
        public static readonly DependencyProperty SteamErrorAlreadyLoggedInElsewhereVisibilityProperty = DependencyProperty.Register(
            "SteamErrorAlreadyLoggedInElsewhereVisibility",
            typeof( Visibility ),
            s_ThisType );

        public static readonly DependencyProperty SteamErrorAuthorizationRequiredVisibilityProperty = DependencyProperty.Register(
            "SteamErrorAuthorizationRequiredVisibility",
            typeof( Visibility ),
            s_ThisType );

        public static readonly DependencyProperty SteamErrorAuthorizationFailedVisibilityProperty = DependencyProperty.Register(
            "SteamErrorAuthorizationFailedVisibility",
            typeof( Visibility ),
            s_ThisType );

        /// <summary>
        /// The code text starts null, and the control neither validates nor trims it.
        /// </summary>
        public static readonly DependencyProperty SteamErrorAuthorizationCodeTextProperty = DependencyProperty.Register(
            "SteamErrorAuthorizationCodeText",
            typeof( string ),
            s_ThisType );

        public static readonly DependencyProperty SteamServiceUnavalableVisibilityProperty = DependencyProperty.Register(
            "SteamServiceUnavalableVisibility",
            typeof( Visibility ),
            s_ThisType );

        public static readonly DependencyProperty IxneviaServiceUnavalableVisibilityProperty = DependencyProperty.Register(
            "IxneviaServiceUnavalableVisibility",
            typeof( Visibility ),
            s_ThisType );

        /// <summary>
        /// Stored like the other commands; the control itself never invokes it.
        /// </summary>
        public static readonly DependencyProperty ReconnectIxneviaChatButtonCommandProperty = DependencyProperty.Register(
            "ReconnectIxneviaChatButtonCommand",
            typeof( ICommand ),
            s_ThisType );


        /// <summary>
        /// Plain string with no default, so it is null until set.
        /// </summary>
        public static readonly DependencyProperty PreLoginCommentProperty = DependencyProperty.Register(
            "PreLoginComment",
            typeof( string ),
            s_ThisType );

        #endregion
     

        /// <summary>
        /// WPF calls this after building the visual tree from the template, which is why FindName
        /// can locate template parts here. The base call comes first so the inherited handling runs
        /// before the password box is filled.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // FindName with this as the templated parent searches only this instance's template
            // tree. The as-cast gives null both when the name is absent and when the element is
            // not a PasswordBox.
            var passwordBox = Template.FindName( "PART_PasswordTextBox", this ) as PasswordBox;
            // Each guard returns without touching anything: a missing part, a null data context, a
            // data context that is not a BaseIMViewModel, or a view model with no account service
            // all leave the box as the template built it. DataContext is read only at template
            // time, so a data context assigned later does not refill the box.
            if ( passwordBox == null ||
                 DataContext == null ||
                 ( !( DataContext is BaseIMViewModel ) ) ||
                 ( DataContext as BaseIMViewModel ).AccountServiceBase == null )
                return;

            // PasswordBox.Password is a plain CLR property rather than a dependency property, so
            // the template cannot bind it and it is set here in code. The box receives whatever
            // TryGetAutoLoginPasswordFromStoredCredentials returns.
            passwordBox.Password = ( DataContext as BaseIMViewModel ).AccountServiceBase.TryGetAutoLoginPasswordFromStoredCredentials();
        }

        #region Common properties

        /// <summary>
        /// This wrapper and all the ones below only forward to GetValue or SetValue. XAML and
        /// bindings bypass them, so a reaction to a change belongs in property metadata callbacks,
        /// not in a setter.
        /// </summary>
        public eViewLoginState LoginState
        {
            get { return (eViewLoginState)GetValue( LoginStateProperty ); }
            set { SetValue( LoginStateProperty, value ); }
        }

        public Style IconStyle
        {
            get { return (Style)GetValue( IconStyleProperty ); }
            set { SetValue( IconStyleProperty, value ); }
        }

        /// <summary>
        /// No cast is needed because the property is typed object; any value, including null, comes
        /// back unchanged.
        /// </summary>
        public object HeaderContent
        {
            get { return GetValue( HeaderContentProperty ); }
            set { SetValue( HeaderContentProperty, value ); }
        }

        public DataTemplate HeaderContentTemplate
        {
            get { return (DataTemplate)GetValue( HeaderContentTemplateProperty ); }
            set { SetValue( HeaderContentTemplateProperty, value ); }
        }

        public object AccountHeaderContent
        {
            get { return GetValue( AccountHeaderContentProperty ); }
            set { SetValue( AccountHeaderContentProperty, value ); }
        }

        public DataTemplate AccountHeaderContentTemplate
        {
            get { return (DataTemplate)GetValue( AccountHeaderContentTemplateProperty ); }
            set { SetValue( AccountHeaderContentTemplateProperty, value ); }
        }

        public object PasswordHeaderContent
        {
            get { return GetValue( PasswordHeaderContentProperty ); }
            set { SetValue( PasswordHeaderContentProperty, value ); }
        }

        public DataTemplate PasswordHeaderContentTemplate
        {
            get { return (DataTemplate)GetValue( PasswordHeaderContentTemplateProperty ); }
            set { SetValue( PasswordHeaderContentTemplateProperty, value ); }
        }

        /// <summary>
        /// Returns null until something sets it, since the registration gives no empty-string
        /// default.
        /// </summary>
        public string AcountTextBoxInput
        {
            get { return (string)GetValue( AcountTextBoxInputProperty ); }
            set { SetValue( AcountTextBoxInputProperty, value ); }
        }

        public object LoginErrorContent
        {
            get { return GetValue( LoginErrorContentProperty ); }
            set { SetValue( LoginErrorContentProperty, value ); }
        }

        public DataTemplate LoginErrorContentTemplate
        {
            get { return (DataTemplate)GetValue( LoginErrorContentTemplateProperty ); }
            set { SetValue( LoginErrorContentTemplateProperty, value ); }
        }

        /// <summary>
        /// Starts as Visible, so the error area is shown unless LoginErrorVisibility is explicitly
        /// set to Collapsed or Hidden.
        /// </summary>
        public Visibility LoginErrorVisibility
        {
            get { return (Visibility)GetValue( LoginErrorVisibilityProperty ); }
            set { SetValue( LoginErrorVisibilityProperty, value ); }
        }

        public object LoginButtonContent
        {
            get { return GetValue( LoginButtonContentProperty ); }
            set { SetValue( LoginButtonContentProperty, value ); }
        }

        public Style LoginButtonStyle
        {
            get { return (Style)GetValue( LoginButtonStyleProperty ); }
            set { SetValue( LoginButtonStyleProperty, value ); }
        }

        /// <summary>
        /// Setting a command here stores a local value, which replaces any one-way binding on
        /// LoginButtonCommand.
        /// </summary>
        public ICommand LoginButtonCommand
        {
            get { return (ICommand)GetValue( LoginButtonCommandProperty ); }
            set { SetValue( LoginButtonCommandProperty, value ); }
        }

        /// <summary>
        /// CancelButtonVisibility and LoginButtonVisibility are set independently; changing one
        /// never changes the other.
        /// </summary>
        public Visibility CancelButtonVisibility
        {
            get { return (Visibility)GetValue( CancelButtonVisibilityProperty ); }
            set { SetValue( CancelButtonVisibilityProperty, value ); }
        }

        public Visibility LoginButtonVisibility
        {
            get { return (Visibility)GetValue( LoginButtonVisibilityProperty ); }
            set { SetValue( LoginButtonVisibilityProperty, value ); }
        }

        public ICommand CancelButtonCommand
        {
            get { return (ICommand)GetValue( CancelButtonCommandProperty ); }
            set { SetValue( CancelButtonCommandProperty, value ); }
        }

        /// <summary>
        /// Forwards to GetValue or SetValue like the other wrappers, but over several lines instead
        /// of one.
        /// </summary>
        public ICommand ContinueButtonCommand
        {
            get
            {
                return (ICommand)GetValue( ContinueButtonCommandProperty );
            }
            set
            {
                SetValue( ContinueButtonCommandProperty, value );
            }
        }

        /// <summary>
        /// Both CredentialsVisibility and LogoAndTitleVisibility start as Visible.
        /// </summary>
        public Visibility CredentialsVisibility
        {
            get { return (Visibility)GetValue( CredentialsVisibilityProperty ); }
            set { SetValue( CredentialsVisibilityProperty, value ); }
        }

        public Visibility LogoAndTitleVisibility
        {
            get { return (Visibility)GetValue( LogoAndTitleVisibilityProperty ); }
            set { SetValue( LogoAndTitleVisibilityProperty, value ); }
        }

        #endregion

        #region Secondary Message

        public object SecondaryMessageContent
        {
            get { return GetValue( SecondaryMessageContentProperty ); }
            set { SetValue( SecondaryMessageContentProperty, value ); }
        }

        public DataTemplate SecondaryMessageContentTemplate
        {
            get { return (DataTemplate)GetValue( SecondaryMessageContentTemplateProperty ); }
            set { SetValue( SecondaryMessageContentTemplateProperty, value ); }
        }

        public eMessegeBoxIcon SecondaryMessageIconType
        {
            get { return (eMessegeBoxIcon)GetValue( SecondaryMessageIconTypeProperty ); }
            set { SetValue( SecondaryMessageIconTypeProperty, value ); }
        }

        /// <summary>
        /// SecondaryMessageVisibility is read and written independently of
        /// SecondaryMessageVisibilityOverride; setting one never updates the other.
        /// </summary>
        public Visibility SecondaryMessageVisibility
        {
            get { return (Visibility)GetValue( SecondaryMessageVisibilityProperty ); }
            set { SetValue( SecondaryMessageVisibilityProperty, value ); }
        }

        public Visibility SecondaryMessageVisibilityOverride
        {
            get { return (Visibility)GetValue( SecondaryMessageVisibilityOverrideProperty ); }
            set { SetValue( SecondaryMessageVisibilityOverrideProperty, value ); }
        }

        #endregion

        #region Custom Message

        /// <summary>
        /// CustomMessageStyle has no default, so it reads as null until set.
        /// </summary>
        public Style CustomMessageStyle
        {
            get { return (Style)GetValue( CustomMessageStyleProperty ); }
            set { SetValue( CustomMessageStyleProperty, value ); }
        }

        public object CustomMessageContent
        {
            get { return GetValue( CustomMessageContentProperty ); }
            set { SetValue( CustomMessageContentProperty, value ); }
        }

        public DataTemplate CustomMessageContentTemplate
        {
            get { return (DataTemplate)GetValue( CustomMessageContentTemplateProperty ); }
            set { SetValue( CustomMessageContentTemplateProperty, value ); }
        }

        /// <summary>
        /// Starts as Visible, like the other message visibilities.
        /// </summary>
        public Visibility CustomMessageVisibility
        {
            get { return (Visibility)GetValue( CustomMessageVisibilityProperty ); }
            set { SetValue( CustomMessageVisibilityProperty, value ); }
        }

        #endregion

        #region Steam pre login screen
        public Visibility SteamErrorAlreadyLoggedInElsewhereVisibility
        {
            get { return (Visibility)GetValue( SteamErrorAlreadyLoggedInElsewhereVisibilityProperty ); }
            set { SetValue( SteamErrorAlreadyLoggedInElsewhereVisibilityProperty, value ); }
        }

        public Visibility SteamErrorAuthorizationRequiredVisibility
        {
            get { return (Visibility)GetValue( SteamErrorAuthorizationRequiredVisibilityProperty ); }
            set { SetValue( SteamErrorAuthorizationRequiredVisibilityProperty, value ); }
        }

        public Visibility SteamErrorAuthorizationFailedVisibility
        {
            get { return (Visibility)GetValue( SteamErrorAuthorizationFailedVisibilityProperty ); }
            set { SetValue( SteamErrorAuthorizationFailedVisibilityProperty, value ); }
        }

        /// <summary>
        /// The unboxing cast is to string, so the getter returns null when nothing has been set.
        /// </summary>
        public string SteamErrorAuthorizationCodeText
        {
            get { return (string)GetValue( SteamErrorAuthorizationCodeTextProperty ); }
            set { SetValue( SteamErrorAuthorizationCodeTextProperty, value ); }
        }

        /// <summary>
        /// Both service-unavailable visibilities start as Visible and are set independently of the
        /// other error states.
        /// </summary>
        public Visibility SteamServiceUnavalableVisibility
        {
            get { return (Visibility)GetValue( SteamServiceUnavalableVisibilityProperty ); }
            set { SetValue( SteamServiceUnavalableVisibilityProperty, value ); }
        }

        public Visibility IxneviaServiceUnavalableVisibility
        {
            get { return (Visibility)GetValue( IxneviaServiceUnavalableVisibilityProperty ); }
            set { SetValue( IxneviaServiceUnavalableVisibilityProperty, value ); }
        }

        public ICommand ReconnectIxneviaChatButtonCommand
        {
            get { return (ICommand)GetValue( ReconnectIxneviaChatButtonCommandProperty ); }
            set { SetValue( ReconnectIxneviaChatButtonCommandProperty, value ); }
        }


        /// <summary>
        /// The cast to string returns null until a value is set.
        /// </summary>
        public string PreLoginComment
        {
            get { return (string)GetValue( PreLoginCommentProperty ); }
            set { SetValue( PreLoginCommentProperty, value ); }
        }
         

        #endregion
    }
}
