/*
 * Test window for the auto-tweet promo's visual states. SelectedState holds the current state and
 * is changed by a next-state button, by hot-zone enter and leave commands, by a continue command
 * and by changes to IsAutoTweetChecked. The three commands are created in the constructor after
 * InitializeComponent and exposed as dependency properties so the template can bind to them.
 * Toggling the check resets the state, while hover and submit change it only in the matching check
 * state.
 */
using System;
using System.Windows;
using System.Windows.Input;

using IxneVia.Client.CommonUtils;
using IxneVia.Client.Core.Commands;

namespace IxneVia.Client.Core.Windows
{
	public partial class WindowPromoTest
    {
        private static readonly Type s_ThisType = typeof(WindowPromoTest);

        /// <summary>
        /// Registered without metadata, so it starts at the enum's default value until
        /// IsAutoTweetChecked changes or the button is clicked.
        /// </summary>
        public eAutoTweetPromoStates SelectedState
        {
            get { return (eAutoTweetPromoStates)GetValue(SelectedStateProperty); }
            set { SetValue(SelectedStateProperty, value); }
        }
        public static readonly DependencyProperty SelectedStateProperty =
            DependencyProperty.Register("SelectedState", typeof(eAutoTweetPromoStates), s_ThisType);

        //========================================================= CONSTRUCTOR ========================================================

        #region Constructor

        public WindowPromoTest()
        {
            InitializeComponent();

            CommandAboutToUncheckHotzoneEnter = new RelayCommand((object param) => CommandAboutToUncheckHotzoneEnterExecuted());
            CommandAboutToUncheckHotzoneLeave = new RelayCommand((object param) => CommandAboutToUncheckHotzoneLeaveExecuted());
            CommandButtonContinueClicked = new RelayCommand((object param) => CommandButtonContinueClickedExecuted());

        }

        #endregion



        /// <summary>
        /// Cycles through the states in a fixed loop: Checked, AboutToUncheck, Unchecked,
        /// UncheckedSubmitted, then back to Checked. Any other value is left unchanged, and
        /// IsAutoTweetChecked is ignored here.
        /// </summary>
        private void ButtonNextState_Click(object sender, RoutedEventArgs e)
		{
            switch (this.SelectedState)
            {
                case eAutoTweetPromoStates.Checked:
                    this.SelectedState = eAutoTweetPromoStates.AboutToUncheck;
                    break;
                case eAutoTweetPromoStates.AboutToUncheck:
                    this.SelectedState = eAutoTweetPromoStates.Unchecked;
                    break;
                case eAutoTweetPromoStates.Unchecked:
                    this.SelectedState = eAutoTweetPromoStates.UncheckedSubmitted;
                    break;
                case eAutoTweetPromoStates.UncheckedSubmitted:
                    this.SelectedState = eAutoTweetPromoStates.Checked;
                    break;
                default:
                    break;
            }
        }

        public ICommand CommandAboutToUncheckHotzoneEnter
        {
            get { return (ICommand) GetValue(CommandAboutToUncheckHotzoneEnterProperty); }
            set { SetValue(CommandAboutToUncheckHotzoneEnterProperty, value); }
        }

        public static readonly DependencyProperty CommandAboutToUncheckHotzoneEnterProperty =
            DependencyProperty.Register("CommandAboutToUncheckHotzoneEnter", typeof(ICommand), s_ThisType);

        public ICommand CommandAboutToUncheckHotzoneLeave
        {
            get { return (ICommand) GetValue(CommandAboutToUncheckHotzoneLeaveProperty); }
            set { SetValue(CommandAboutToUncheckHotzoneLeaveProperty, value); }
        }

        public static readonly DependencyProperty CommandAboutToUncheckHotzoneLeaveProperty =
            DependencyProperty.Register("CommandAboutToUncheckHotzoneLeave", typeof(ICommand), s_ThisType);

        public bool IsAutoTweetChecked
        {
            get { return (bool) GetValue(IsAutoTweetCheckedProperty); }
            set { SetValue(IsAutoTweetCheckedProperty, value); }
        }

        /// <summary>
        /// Registered with a change callback so that each toggle rewrites SelectedState. With no
        /// default given, it starts false.
        /// </summary>
        public static readonly DependencyProperty IsAutoTweetCheckedProperty =
            DependencyProperty.Register("IsAutoTweetChecked", typeof(bool), s_ThisType, new PropertyMetadata(isAutoTweetChecked_PropertyChanged));

        public ICommand CommandButtonContinueClicked
        {
            get { return (ICommand)GetValue(CommandButtonContinueClickedProperty); }
            set { SetValue(CommandButtonContinueClickedProperty, value); }
        }

        public static readonly DependencyProperty CommandButtonContinueClickedProperty =
            DependencyProperty.Register("CommandButtonContinueClicked", typeof(ICommand), s_ThisType);

        /// <summary>
        /// Entering the hot zone previews AboutToUncheck only while checked, and leaving restores
        /// Checked. When unchecked, both commands do nothing.
        /// </summary>
        private void CommandAboutToUncheckHotzoneEnterExecuted()
        {
            if (this.IsAutoTweetChecked)
            {
                this.SelectedState = eAutoTweetPromoStates.AboutToUncheck;
            }
        }

        private void CommandAboutToUncheckHotzoneLeaveExecuted()
        {
            if (this.IsAutoTweetChecked)
            {
                this.SelectedState = eAutoTweetPromoStates.Checked;
            }
        }

        /// <summary>
        /// WPF calls this only when the value actually changes. The call overrides any hover or
        /// submitted state with Checked or Unchecked.
        /// </summary>
        private static void isAutoTweetChecked_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var that = d as WindowPromoTest;
            if (that.IsAutoTweetChecked)
            {
                that.SelectedState = eAutoTweetPromoStates.Checked;
            }
            else
            {
                that.SelectedState = eAutoTweetPromoStates.Unchecked;
            }
        }

        /// <summary>
        /// Continue moves to UncheckedSubmitted only when unchecked; while checked, it leaves the
        /// state as it is.
        /// </summary>
        private void CommandButtonContinueClickedExecuted()
        {
            if (!this.IsAutoTweetChecked)
            {
                this.SelectedState = eAutoTweetPromoStates.UncheckedSubmitted;
            }
        }

    }
}
