/*
 * Shows a modal message window whose text, title and button caption are set through properties
 * mapped onto named XAML elements. The static Show overloads all funnel into the four-argument
 * one, which builds a fresh window, applies only the values that are not null, attaches an owner
 * only when that owner is loaded, and blocks in ShowDialog. Both ShowUnexpectedError overloads do
 * not use this window: they hand the crash message to WindowsManager, and the second logs only
 * when asked to.
 */
using System.Windows;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Windows;
using IxneVia.Client.CommonUtils.Logging;
using System;
using Microsoft.Win32;
using System.Runtime.Serialization.Json;
using IxneVia.Client.Core.Utils;
using IxneVia.Client.BL.Managers;

namespace IxneVia.Client.Core
{
    /// <summary>
    /// Interaction logic for WindowErrorMsg.xaml
    /// </summary>
    public partial class WindowErrorMsg : WindowBase
    {
        static readonly ILogger s_Logger = LogHelper.GetLogger(UIHelper.IsInDesignTime);

        public WindowErrorMsg()
        {
            InitializeComponent();
            // CenterOwner only takes effect when an Owner is set, which Show does only for a
            // loaded owner window.
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        public string MsgText
        {
            get { return _textBlockMsgText.Text; }
            set { _textBlockMsgText.Text = value; }
        }

        public string MsgTitle
        {
            get { return _TextBlockError.Text; }
            set { _TextBlockError.Text = value; }
        }

        public string ButtonText
        {
            get { return _buttonOK.Content.ToString(); }
            set { _buttonOK.Content = value; }
        }

        private void _buttonOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public static void Show(string i_Msg)
        {
            Show(null, i_Msg);
        }

        public static void ShowUnexpectedError(Window i_Owner, Exception ex, string i_ActionName)
        {
            // The log entry is the exception plus "Failed to run: " followed by the action name,
            // so ShowUnexpectedError(w, ex, "Save") logs "Failed to run: Save".
            s_Logger.HandleCatch(ex, "Failed to run: " + i_ActionName);
            WindowsManager.Instance.MessageAndErrorWindowsManagerObj.ShowErrorMessage_ApplicationCrash();
        }

        /// <summary>
        /// As ShowUnexpectedError, with the error logged only when i_Log is set.
        /// </summary>
        public static void ShowUnexpectedError(Window i_Owner, Exception ex, string i_ActionName, bool i_Log)
        {
            if (i_Log)
            {
                s_Logger.HandleCatch(ex, "Failed to run: " + i_ActionName);
            }

            WindowsManager.Instance.MessageAndErrorWindowsManagerObj.ShowErrorMessage_ApplicationCrash();
        }

        /// <summary>
        /// Each shorter overload passes null for what it lacks, so the window keeps the title and
        /// button text from its XAML.
        /// </summary>
        public static void Show(Window i_Owner, string i_Msg)
        {
            Show(i_Owner, i_Msg, null);
        }

        public static void Show(Window i_Owner, string i_Msg, string i_Title)
        {
            Show(i_Owner, i_Msg, i_Title, null);
        }

        /// <summary>
        /// Shows the message and waits until the user closes it; a null title or button text
        /// keeps the window's own.
        /// </summary>
        public static void Show(Window i_Owner, string i_Msg, string i_Title, string i_ButtonText)
        {
            WindowErrorMsg window = new WindowErrorMsg { MsgText = i_Msg };
            if (i_Title != null)
            {
                window.MsgTitle = i_Title;
            }

            if (i_ButtonText != null)
            {
                window.ButtonText = i_ButtonText;
            }

            // WPF rejects an owner window that has not yet been shown, so an owner that is not
            // loaded is left out and the window opens unowned.
            if (i_Owner != null && i_Owner.IsLoaded)
            {
                window.Owner = i_Owner;
            }

            // ShowDialog blocks the caller until the window closes, normally through the OK
            // button's Click handler calling Close.
            window.ShowDialog();
        }

        private void _buttonSendLog_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
