/*
 * View model for the guidance window, built from dependency properties. At construction it
 * subscribes to TCManager's guidance-state event. When guidance is shown, it refreshes the gamepad
 * message flag and opens the window; otherwise it closes the window. The button command asks
 * TCManager to close the in-game guidance layer and mark it handled. In design time, nothing is
 * hooked and no command is created.
 */
using System;
using IxneVia.Client.Core.Commands;
using IxneVia.Client.Core.Utils;
using IxneVia.Client.Core.Windows;
using System.Windows;
using System.Windows.Input;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL;

namespace IxneVia.Client.Core.ViewModels
{
    public class WindowTCGuidanceViewModel : BaseWindowViewModel
    {
        /// <summary>
        /// Read from the login session on each access, never cached.
        /// </summary>
        private TCManager TCManagerObj { get { return LoginSession.Instance.TCManager; } }

        /// <summary>
        /// Static fields initialise in source order, so this field must stay above the
        /// registrations that use it. Moved below them, it would still be null when they register.
        /// </summary>
        private static Type s_ThisType = typeof(WindowTCGuidanceViewModel);

        /// <summary>
        /// Defaults to ShowGuidance until something sets another state.
        /// </summary>
        public static readonly DependencyProperty SelectedStateProperty =
           DependencyProperty.Register("SelectedState", typeof(eTCGuidanceLayerStoryboardState),
                                       s_ThisType, new PropertyMetadata(eTCGuidanceLayerStoryboardState.ShowGuidance));

        public static readonly DependencyProperty CommandGuidanceButtonTappedProperty =
            DependencyProperty.Register("CommandGuidanceButtonTapped", typeof(ICommand),
                                        s_ThisType);

        /// <summary>
        /// Registered without metadata, so its default is false.
        /// </summary>
        public static readonly DependencyProperty ShowGameControlDeviceMessageProperty = 
            DependencyProperty.Register("ShowGameControlDeviceMessage", typeof(Boolean), 
                                        s_ThisType);

        public WindowTCGuidanceViewModel()
            : base("WindowTCGuidance", false)
        {
            if (!UIHelper.IsInDesignTime)
            {
                hookToTCManagerEvents();
                InitializeCommands();
            }
        }

        private void hookToTCManagerEvents()
        {
            TCManagerObj.TCGuidanceStateChanged += new EventHandler<TCGuidanceStateEventArgs>(TCManagerObj_TCGuidanceStateChanged);
        }

        private void InitializeCommands()
        {
            CommandGuidanceButtonTapped = new RelayCommand((param) => { commandGuidanceButtonTappedExecuted(); });
        }

        private void InitializeGameControlDeviceMessage()
        {
            ShowGameControlDeviceMessage = TCManagerObj.DoesCurrentGameRequireGamepadControlDeviceSetting();
        }

        /// <summary>
        /// The gamepad flag is recomputed before the window opens, so the window binds the value
        /// for the current game rather than the one from its last showing.
        /// </summary>
        void TCManagerObj_TCGuidanceStateChanged(object sender, TCGuidanceStateEventArgs e)
        {
            if (e.ShowGuidace)
            {
                InitializeGameControlDeviceMessage();
                WindowsManager.Instance.OpenWindow<WindowTCGuidance>();
            }
            else
            {
                WindowsManager.Instance.CloseWindow<WindowTCGuidance>(true);
            }
        }

        /// <summary>
        /// Goes to the login session's TCManager directly, not through the TCManagerObj property,
        /// though both read the same instance.
        /// </summary>
        private void commandGuidanceButtonTappedExecuted()
        {
            IxneVia.Client.BL.LoginSession.Instance.TCManager.CloseInGameGuidanceLayerAndMarkeHandled();
        }

        public eTCGuidanceLayerStoryboardState SelectedState
        {
            get { return (eTCGuidanceLayerStoryboardState)GetValue(SelectedStateProperty); }
            set { SetValue(SelectedStateProperty, value); }
        }

        public ICommand CommandGuidanceButtonTapped
        {
            get { return (ICommand)GetValue(CommandGuidanceButtonTappedProperty); }
            set { SetValue(CommandGuidanceButtonTappedProperty, value); }
        }

        /// <summary>
        /// Determines whether Gamepad mouse message should be displayed
        /// </summary>
        public bool ShowGameControlDeviceMessage
        {
            get { return (Boolean)GetValue(ShowGameControlDeviceMessageProperty); }
            set { SetValue(ShowGameControlDeviceMessageProperty, value); }
        }
    }
}
