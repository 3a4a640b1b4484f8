/*
 * View model for the browser window. It passes "WindowBrowser" and true to its base constructor
 * and exposes a new-tab command and a SupressWelcomeTab flag as dependency properties. When the
 * new-tab command runs, it invokes an ActionBrowseToUri with the homepage URL taken from the
 * application resources.
 */
using System.Windows;
using System.Windows.Input;

using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.Core.Actions;
using IxneVia.Client.Core.Commands;
using IxneVia.Client.Core.Utils;
using IxneVia.Client.CommonUtils;

namespace IxneVia.Client.Core.ViewModels
{

    public sealed class WebBrowserViewModel : BaseWindowViewModel
    {
        #region Consts

        private static readonly System.Type s_ThisType = typeof (WebBrowserViewModel);

        #endregion //Consts


        #region DependencyProperty

        public static readonly DependencyProperty ButtonAddTabClickedCommandProperty =
            DependencyProperty.Register("ButtonAddTabClickedCommand", typeof(ICommand), s_ThisType);

        /// <summary>
        /// Registered without metadata, so the flag defaults to false.
        /// </summary>
        public static readonly DependencyProperty SupressWelcomeTabProperty =
            DependencyProperty.Register("SupressWelcomeTab", typeof(bool), s_ThisType);

        #endregion // DependencyProperty

        #region Data Members

        string m_HomepageURL;

        #endregion //Data Members

        #region Constructor

        public WebBrowserViewModel()
            : base("WindowBrowser", true)
        {
            CloseWindowSequence = eCloseWindowSequence.Close;
            // In the designer, this whole block is skipped, leaving the command null and the
            // homepage unread.
            if(!UIHelper.IsInDesignTime)
            {
                initializeAddButtonCommand();
                // Only partner id 3301 initialises the Flash webcam privacy settings here.
                if (SettingsBL.StaticGeneral.Partner_ID == 3301)
                {
                    WindowGameCrushViewModel.InitFlashWebcamPrivacySettings();
                }
            }
        }

        #endregion // Constructor

        #region Window Service

        protected override bool adjustDPIForWindowsProperties()
        {
            return true;
        }

        #endregion // Window Service

        #region Navigation

        private void initializeAddButtonCommand()
        {
            // The homepage URL is read once, when the command is created. If the resource is
            // missing or is not a string, the URL is null and each new tab is opened with a null
            // URL.
            m_HomepageURL = Application.Current.TryFindResource("HomePageURL") as string;
            ButtonAddTabClickedCommand = new RelayCommand(ButtonAddTabClickedCommand_Executed);
        }

        /// <summary>
        /// The command parameter is ignored. Each click builds a fresh action with the homepage URL
        /// cached at construction.
        /// </summary>
        private void ButtonAddTabClickedCommand_Executed(object param)
        {
            ActionBrowseToUri actionBrowseToUri = new ActionBrowseToUri {URL = m_HomepageURL};
            actionBrowseToUri.InvokeManual();
        }

        #endregion // Navigation

        /// <summary>
        /// Gets and sets the new tab button command
        /// </summary>
        public ICommand ButtonAddTabClickedCommand
        {
            get
            {
                return (ICommand)GetValue(ButtonAddTabClickedCommandProperty);
            }
            set
            {
                SetValue(ButtonAddTabClickedCommandProperty, value);
            }
        }

        /// <summary>
        /// This property expects to recieve a <see cref="bool"/>. Associative property can be enabled/disabled from here.
        /// </summary>
        public bool SupressWelcomeTab
        {
            get
            {
                return (bool)GetValue(SupressWelcomeTabProperty);
            }
            set
            {
                SetValue(SupressWelcomeTabProperty, value);
            }
        }
    }
}
