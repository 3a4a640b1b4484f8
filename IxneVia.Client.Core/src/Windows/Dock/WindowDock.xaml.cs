using System;
using System.Collections.ObjectModel;
using System.Windows;
using IxneVia.Client.Core.Controls;
using IxneVia.Client.Core.Data;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.ViewModels;

namespace IxneVia.Client.Core.Windows.Dock
{
    /// <summary>
    /// The dock, the client's first window: a bar at the left edge of the screen with one button
    /// per app in the dock (DockButtonsManager); a button launches its app. Closing the dock
    /// hides it.
    /// </summary>
    public partial class WindowDock : WindowBase, INotifiableDock, IIntroducibleDock
    {
        private Action m_IntroCallback;

        public WindowDock()
        {
            InitializeComponent();
            ButtonsItemsControl.ItemsSource = ButtonsWidgetsBank;
            Left = SystemParameters.WorkArea.Left;
            Top = SystemParameters.WorkArea.Top;
            MaxHeight = SystemParameters.WorkArea.Height;
        }

        /// <summary>
        /// The buttons the dock shows.
        /// </summary>
        public ObservableCollection<ButtonDock> ButtonsWidgetsBank => ApplicationDataManager.Instance.ApplicationModel.DockButtonsManager.Buttons;

        public eDockExpansionState ExpansionState { get; set; } = eDockExpansionState.Regular;

        /// <summary>
        /// Set when the dock was expanded for the user (the store launching an app from it): it
        /// stays expanded until the mouse next enters it.
        /// </summary>
        public bool ForceExpandedStateUntilNextMouseIn { get; set; }

        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            ForceExpandedStateUntilNextMouseIn = false;
        }

        #region INotifiableDock

        public bool IsWindowRegionAlwaysFull { get; set; }

        public bool IsDockKeptOpenInRegularState { get; set; }

        public bool IsHoldingExpandedStateWhenMouseIsFarFromDock { get; set; }

        public NotificationViewModel CurrentNotificationViewModel { get; set; }

        public void ShowDock()
        {
            if (ExpansionState == eDockExpansionState.Initial)
            {
                ExpansionState = eDockExpansionState.Regular;
            }

            Show();
        }

        #endregion

        /// <summary>
        /// Hides the dock; it stays alive and ShowDock brings it back.
        /// </summary>
        public void HideDock(bool i_WithAnimation = true)
        {
            Hide();
        }

        /// <summary>
        /// Applies a change to one dock button.
        /// </summary>
        public void WidgetsBankAnimatedButtonUpdate(ButtonDock i_Button, eButtonOperation i_Operation)
        {
            DockButtonsManager buttonsManager = ApplicationDataManager.Instance.ApplicationModel.DockButtonsManager;
            switch (i_Operation)
            {
                case eButtonOperation.NewButtonWithAnimation:
                case eButtonOperation.NewButtonWithOutAnimation:
                    buttonsManager.AddDockButton(i_Button, i_Operation == eButtonOperation.NewButtonWithAnimation, false);
                    break;
                case eButtonOperation.RemoveButtonWithAnimation:
                case eButtonOperation.RemoveButtonWithOutAnimation:
                    buttonsManager.RemoveDockButton(i_Button, i_Operation == eButtonOperation.RemoveButtonWithAnimation, true);
                    break;
                case eButtonOperation.BringButtonIntoView:
                    i_Button?.BringIntoView();
                    break;
                case eButtonOperation.RefreshAllButtons:
                    ButtonsItemsControl.Items.Refresh();
                    break;
                case eButtonOperation.SimulateRemove:
                    break;
            }
        }

        #region IIntroducibleDock

        public void ShowRegularIntro(bool firstTime = false)
        {
            ExpansionState = eDockExpansionState.Regular;
            ShowDock();
            WindowsManager.ShowAndActivateWindow(this);
        }

        /// <summary>
        /// Shows the dock undocked at the given point; the callback runs once it is shown.
        /// </summary>
        public void ShowUndockedIntro(Point i_Location, Action i_Callback)
        {
            ExpansionState = eDockExpansionState.UnDocked;
            Left = i_Location.X;
            Top = i_Location.Y;
            m_IntroCallback = i_Callback;
            ContentRendered += WindowDock_ContentRendered;
            ShowDock();
            if (IsLoaded)
            {
                WindowDock_ContentRendered(this, EventArgs.Empty);
            }
        }

        private void WindowDock_ContentRendered(object sender, EventArgs e)
        {
            ContentRendered -= WindowDock_ContentRendered;
            Action callback = m_IntroCallback;
            m_IntroCallback = null;
            callback?.Invoke();
        }

        #endregion

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // The dock lives as long as the client: closing it only hides it.
            if (!LoginSessionShutdown)
            {
                e.Cancel = true;
                HideDock();
                return;
            }

            base.OnClosing(e);
        }

        private static bool LoginSessionShutdown => IxneVia.Client.BL.LoginSession.Instance.IsShuttingDown;
    }
}
