using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Enums;
using Ixnevia.Extensions;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Web;
using IxneVia.Client.Core.Locales;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// Opens the client's message boxes: a window with a title, a text, an optional check box and
    /// input box, and up to two buttons whose callbacks get the box's results.
    /// </summary>
    public class MessageAndErrorWindowsManager
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        private readonly WindowsManager m_WindowsManager;

        public MessageAndErrorWindowsManager(WindowsManager i_WindowsManager)
        {
            m_WindowsManager = i_WindowsManager;
        }

        /// <summary>
        /// Opens a message box with the given properties; a box already open under the same id is
        /// closed first. With i_Modal the box is shown over i_Owner.
        /// </summary>
        public Window OpenMessageBoxWindow(MessageBoxWindowProperties i_Properties, eWindowID i_WindowID, bool i_Modal = false, Window i_Owner = null)
        {
            return OpenMessageBoxWindow(i_Properties, i_WindowID.ToString(), i_Modal, i_Owner);
        }

        /// <summary>
        /// As above, for a window id given by its name (such as a legacy window id); an owner that
        /// is no window (none, or a view's other host) leaves the box without one.
        /// </summary>
        public Window OpenMessageBoxWindow(MessageBoxWindowProperties i_Properties, string i_WindowID, bool i_Modal, object i_Owner)
        {
            Window owner = i_Owner as Window;
            Window previous = CommonWindowsManager.GetExistingWindowInstance(typeof(WindowBase), Application.Current.Windows, i_WindowID.ToString());
            previous?.Close();

            MessageBoxResults results = new MessageBoxResults { State = i_Properties.State };
            WindowBase window = new WindowBase
            {
                WindowID = i_WindowID.ToString(),
                Title = i_Properties.WindowTitle ?? i_Properties.MessageTitleText ?? string.Empty,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
                MinWidth = i_Properties.MessageMinWidth ?? 300,
                MaxWidth = i_Properties.MessageMaxWidth ?? 600,
            };

            StackPanel panel = new StackPanel { Margin = new Thickness(16) };
            if (i_Properties.ShowMessageTitle != false && !string.IsNullOrEmpty(i_Properties.MessageTitleText))
            {
                panel.Children.Add(new TextBlock { Text = i_Properties.MessageTitleText, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) });
            }

            if (i_Properties.ShowMessageBodyText != false && !string.IsNullOrEmpty(i_Properties.MessageBodyText))
            {
                panel.Children.Add(new TextBlock { Text = i_Properties.MessageBodyText, TextWrapping = TextWrapping.Wrap });
            }

            if (i_Properties.ShowMessageBodyContent == true && i_Properties.MessageBodyContent != null)
            {
                panel.Children.Add(new ContentControl { Content = bodyContent(i_Properties.MessageBodyContent) });
            }

            TextBox inputTextBox = null;
            if (i_Properties.ShowInputTextBox == true)
            {
                inputTextBox = new TextBox { Text = i_Properties.InputTextBoxDefaultText ?? string.Empty, Margin = new Thickness(0, 8, 0, 0) };
                panel.Children.Add(inputTextBox);
            }

            CheckBox checkBox = null;
            if (i_Properties.ShowCheckBox == true)
            {
                checkBox = new CheckBox { Content = i_Properties.CheckBoxText, IsChecked = i_Properties.IsCheckBoxChecked ?? true, Margin = new Thickness(0, 8, 0, 0) };
                panel.Children.Add(checkBox);
            }

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 16, 0, 0) };
            bool buttonClicked = false;
            Action<MessageBoxDelegate, bool> onButton = (callback, close) =>
            {
                buttonClicked = true;
                results.IsCheckBoxChecked = checkBox?.IsChecked == true;
                results.InputTextBoxText = inputTextBox?.Text;
                if (close)
                {
                    window.Close();
                }

                callback?.Invoke(results);
            };

            if (i_Properties.ShowButtonLeft != false)
            {
                Button left = new Button { Content = i_Properties.ButtonLeftText ?? ResourcesCommon.Global_ButtonOK, MinWidth = 80, IsDefault = true };
                left.Click += (s, e) => onButton(i_Properties.CallbackLeftButtonClicked, i_Properties.CloseWindowOnLeftButtonClicked != false);
                buttons.Children.Add(left);
            }

            if (i_Properties.ShowButtonRight == true)
            {
                Button right = new Button { Content = i_Properties.ButtonRightText ?? ResourcesCommon.Global_ButtonCancel, MinWidth = 80, IsCancel = true, Margin = new Thickness(8, 0, 0, 0) };
                right.Click += (s, e) => onButton(i_Properties.CallbackRightButtonClicked, i_Properties.CloseWindowOnRightButtonClicked != false);
                buttons.Children.Add(right);
            }

            panel.Children.Add(buttons);
            window.Content = panel;
            window.Closed += (s, e) =>
            {
                if (!buttonClicked)
                {
                    results.IsCheckBoxChecked = checkBox?.IsChecked == true;
                    results.InputTextBoxText = inputTextBox?.Text;
                    i_Properties.CallbackCloseButtonClicked?.Invoke(results);
                }
            };

            if (i_Properties.LostFocusCancelsMessagebox)
            {
                window.Deactivated += (s, e) => window.Close();
            }

            if (owner != null && owner.IsLoaded)
            {
                window.Owner = owner;
            }

            if (i_Modal)
            {
                window.ShowDialog();
            }
            else
            {
                CommonWindowsManager.ShowAndActivateWindow(window);
            }

            return window;
        }

        /// <summary>
        /// The box's body content: a message with a link (the "TemplateCommonMessageBoxData_MessageWithLink"
        /// content) is shown as its text around a link that opens its URL; other content as it is.
        /// </summary>
        private object bodyContent(object i_Content)
        {
            MessageBoxContent_MessageWithLink message = i_Content as MessageBoxContent_MessageWithLink;
            if (message == null)
            {
                return i_Content;
            }

            Hyperlink link = new Hyperlink(new Run(message.LinkText ?? message.LinkURL));
            link.Click += (s, e) =>
            {
                if (message.OpenLinkInDefaultOSBrowser)
                {
                    WebUtils.OpenUrlInDefaultBrowser(message.LinkURL);
                }
                else
                {
                    m_WindowsManager.BrowserManagerObj.OpenUrl_OMT(message.LinkURL, null, false, false, null, true, null);
                }
            };

            TextBlock text = new TextBlock { TextWrapping = TextWrapping.Wrap };
            text.Inlines.Add(new Run(message.TextBeforeLink ?? string.Empty));
            text.Inlines.Add(link);
            text.Inlines.Add(new Run(message.TextAfterLink ?? string.Empty));
            return text;
        }

        private Window showMessage(string i_Title, string i_Body, eWindowID i_WindowID)
        {
            return OpenMessageBoxWindow(new MessageBoxWindowProperties
            {
                MessageTitleText = i_Title,
                MessageBodyText = i_Body,
                ShowButtonRight = false,
            }, i_WindowID);
        }

        /// <summary>
        /// Logs the error and tells the user that the action failed.
        /// </summary>
        public void ShowUnexpectedError(Window i_Owner, Exception i_Exception, string i_ActionName)
        {
            s_Logger.LogErrorEx("Unexpected error in: " + i_ActionName, i_Exception);
            ShowErrorMessage_ApplicationCrash();
        }

        public void ShowErrorMessage_ApplicationCrash()
        {
            showMessage(ResourcesCommon.WindowCrashMessage_WindowTitle, ResourcesCommon.WindowCrashMessage_Message_Intro, eWindowID.WindowCrashMessage);
        }

        public void ShowErrorMessage_SkinContainsImagesWithBadDPI(List<string> i_BadDpiImagePaths)
        {
            showMessage("Skin images", "These skin images have a DPI other than 96 and may look wrong:\n" + string.Join("\n", i_BadDpiImagePaths), eWindowID.WindowMessageBox_InvalidDPIMessage);
        }

        public void ShowMessage_BugReportWindow()
        {
            MessageBoxBugReportResults results = null;
            OpenMessageBoxWindow(new MessageBoxWindowProperties
            {
                WindowTitle = ResourcesCommon.WindowBugReport_WindowTitle,
                MessageTitleText = ResourcesCommon.WindowBugReport_Title,
                MessageBodyText = ResourcesCommon.WindowBugReport_TopDescription,
                ShowInputTextBox = true,
                InputTextBoxDefaultText = ResourcesCommon.WindowBugReport_InputDefaultDescription,
                ButtonLeftText = ResourcesCommon.WindowBugReport_ButtonSend,
                ShowButtonRight = true,
                CallbackLeftButtonClicked = i_Results =>
                {
                    results = new MessageBoxBugReportResults { InputTextBoxText = i_Results.InputTextBoxText };
                    s_Logger.LogInfo("Bug report: " + results.InputTextBoxText);
                },
            }, eWindowID.WindowBugReport);
        }

        public void ShowMessage_FileNotFound(string i_Path)
        {
            showMessage("File not found", i_Path, eWindowID.WindowMessageBox_Alert);
        }

        public void ShowMessage_PathNotFound(string i_Path)
        {
            showMessage("Path not found", i_Path, eWindowID.WindowMessageBox_Alert);
        }

        public void ShowMessage_UnauthorizedFolderAccessError()
        {
            showMessage(ResourcesCommon.WindowFolderPicker_UnauthorizedAccess_Title, ResourcesCommon.WindowFolderPicker_UnauthorizedAccess_Message, eWindowID.WindowMessageBox_FolderPickerUnauthorizedAccess);
        }

        public void ShowMessage_SkypeCantCallMoreThanFourBuddiesError()
        {
            showMessage("Skype", "A Skype call can have at most four buddies.", eWindowID.WindowMessageBox_SkypeCantCallMoreThanFourBuddies);
        }

        public void ShowMessage_GCamWebcamAuthorization()
        {
            showMessage("Webcam", "The page asks to use your webcam. Allow it in the Flash settings of the page.", eWindowID.WindowMessageBox_WebCamAuthorizationRequest);
        }

        public void ShowMessage_WMPTooOld()
        {
            showMessage("Windows Media Player", "This version of Windows Media Player is too old to be controlled. Please update it.", eWindowID.WindowMessageBox_MusicPlayerWMPTooOldMessage);
        }

        public void ShowTCErrorMessage_GameLaunchFailed(IExtensionData i_TCAppExtensionData, object i_TCAppSettings)
        {
            showMessage(i_TCAppExtensionData?.DisplayName, "The game could not be launched.", eWindowID.WindowMessageBox_TouchControl_GameLaunchError);
        }

        /// <summary>
        /// Tells the user the touch-control trial of the game is over: the left button goes to the
        /// store, the right one back to the game.
        /// </summary>
        public void ShowTCTrialOverMessage(int i_GameClassID, string i_GameTitle, MessageBoxDelegate i_GoToStore, MessageBoxDelegate i_BackToGame)
        {
            OpenMessageBoxWindow(new MessageBoxWindowProperties
            {
                MessageTitleText = i_GameTitle,
                MessageBodyText = "The touch control trial for this game is over.",
                ButtonLeftText = "Get it",
                ButtonRightText = "Back to game",
                ShowButtonRight = true,
                CallbackLeftButtonClicked = i_GoToStore,
                CallbackRightButtonClicked = i_BackToGame,
                State = i_GameClassID,
            }, eWindowID.WindowMessageBox_TouchControl_TrialTimeOver);
        }
    }
}
