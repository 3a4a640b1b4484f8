/*
 * Extends TextBlock with an Interactivity TriggerAction held in Action, and keeps the bool
 * IsActionAvailable in step with whether an action is set. The static constructor registers both
 * properties and overrides the default style key so a style keyed by this type applies.
 */
namespace IxneVia.Client.Core.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interactivity;
    using TriggerAction = System.Windows.Interactivity.TriggerAction;

    public class TextBlockWithAction : TextBlock
    {
        /// <summary>
        /// Public and set once, in the static constructor.
        /// </summary>
        public static readonly Type s_ThisType;

        public TextBlockWithAction()
        {
        }

        static TextBlockWithAction()
        {
            s_ThisType = typeof(TextBlockWithAction);

            // The default is null, so IsActionAvailable starts false and agrees with it.
            ActionProperty = DependencyProperty.Register(
                nameof( Action ), typeof( TriggerAction ), s_ThisType, new PropertyMetadata( null, Action_Changed ) );
            // Also publicly settable; a direct set holds until Action next changes and the
            // callback overwrites it.
            IsActionAvailableProperty = DependencyProperty.Register(
                nameof( IsActionAvailable ), typeof( bool ), s_ThisType, new PropertyMetadata( false ) );

            // Makes WPF look up the default style keyed by this type rather than the TextBlock
            // style.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(TextBlockWithAction), new FrameworkPropertyMetadata(typeof(TextBlockWithAction)));
        }

        public TriggerAction Action
        {
            get { return ( TriggerAction )GetValue( ActionProperty ); }
            set { SetValue( ActionProperty, value ); }
        }

        private static void Action_Changed( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            ( d as TextBlockWithAction ).IsActionAvailable = e.NewValue != null;
        }

        public bool IsActionAvailable
        {
            get { return ( bool )GetValue( IsActionAvailableProperty ); }
            set { SetValue( IsActionAvailableProperty, value ); }
        }
        /// <summary>
        /// Assigned in the static constructor, which runs before any instance exists, so the
        /// wrappers find them set.
        /// </summary>
        public static readonly DependencyProperty ActionProperty;
        public static readonly DependencyProperty IsActionAvailableProperty;
    }
}
