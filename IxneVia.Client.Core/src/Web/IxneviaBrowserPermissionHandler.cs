/*
 * Asks the user before a normal browser page may use the microphone or the camera. Only a request
 * for exactly one of the two is offered to the user, and any other set of flags is refused. The
 * dialog is built later on the dispatcher thread. Yes continues with the requested set, and No or
 * closing the box cancels the request. If the browser view closes first, the box is closed, and
 * each button handler removes that closing hook again.
 */
using IxneVia.BL.Interfaces;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.ViewModels;
using Ixnevia.Cef.Browser.Handlers;
using System;
using System.Windows;
using Ixnevia.Cef.Browser.Views;
using System.Windows.Threading;
using Xilium.CefGlue;
using Newtonsoft.Json.Linq;

namespace IxneVia.Client.Core.Web
{
    class IxneviaBrowserPermissionHandler : IxneviaPermissionBaseHandler
    {
        private readonly Dispatcher _dispatcher;

        public IxneviaBrowserPermissionHandler(IxneviaCefClient client,Dispatcher dispatcher) : base(client)
        {
            _dispatcher = dispatcher;
        }

        /// <summary>
        /// Returning true keeps the request open until the dialog calls the callback, and false
        /// leaves the request unhandled.
        /// </summary>
        protected override bool OnRequestMediaAccessPermission(CefBrowser browser, CefFrame frame, string requestingOrigin, CefMediaAccessPermissionTypes requestedPermissions, CefMediaAccessCallback callback)
        {
            try
            {
                var requestedMessage = GetMediaFromRequest(requestedPermissions);
                // The switch matches single values only, so audio and video requested together map
                // to null and are blocked here.
                if (string.IsNullOrEmpty(requestedMessage))
                {
                    _logger.LogWarning($"block {requestingOrigin} media access request {requestedPermissions}");
                    return false;
                }
                // The view is looked up now because the finally block disposes the browser before
                // the queued dialog runs.
                var view = _client.GetBrowserView(browser);
                // BeginInvoke only queues the dialog, so true is returned before the user answers.
                _dispatcher.BeginInvoke((Action)(() =>
                {
                    try
                    {
                        ShowJSAlertOrConfirmDialog(view, requestedMessage, requestingOrigin, requestedPermissions, callback);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogErrorEx("media access request error " + requestingOrigin, ex);
                        try
                        {
                            // Cancel has its own guard so that a failure here cannot escape the
                            // dispatcher callback.
                            callback?.Cancel();
                        }
                        catch
                        {
                        }
                    }
                }));
                return true;
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // Only the view and the callback are captured by the queued lambda, so the browser
                // and the frame can be released here.
                browser?.Dispose();
                frame?.Dispose();
            }
            return false;
        }

        private void ShowJSAlertOrConfirmDialog(IWebBrowser view,  string requestedType, string origin, CefMediaAccessPermissionTypes requestedPermissions, CefMediaAccessCallback callback)
        {
            // The owner window is null when the view or its control is missing.
            var window = view?.Control?.GetParent();
            var type = CefJSDialogType.Confirm;
            var alertProperties = new MessageBoxWindowProperties()
            {
                MessageBodyText = $"{origin} wants to use your {requestedType}",
                ShowMessageBodyText = true,
                ShowMessageTitle = false,
                WindowTitle = type.ToString(),
            };
            var windowToOpen = eLegacyWindowID.MessageWindow.ToString();
            Window messageBox = null;
            alertProperties.ShowInputTextBox = false;

            alertProperties.ShowButtonLeft = true;
            alertProperties.ButtonLeftText = "Yes";
            alertProperties.CloseWindowOnLeftButtonClicked = true;
            // Yes grants the whole requested set unchanged.
            alertProperties.CallbackLeftButtonClicked += new MessageBoxDelegate(res =>
            {
                view.Closing -= OnWindowClosing;
                callback.Continue(requestedPermissions);
            });

            alertProperties.ShowButtonRight = true;
            alertProperties.ButtonRightText = "No";
            alertProperties.CloseWindowOnRightButtonClicked = true;
            alertProperties.CallbackRightButtonClicked += new MessageBoxDelegate(res =>
            {
                view.Closing -= OnWindowClosing;
                callback.Cancel();
            });

            alertProperties.CallbackCloseButtonClicked += new MessageBoxDelegate(res =>
            {
                view.Closing -= OnWindowClosing;
                callback.Cancel();
            });
            windowToOpen = eLegacyWindowID.MessageWindowWithCapability.ToString();
            // The hook is attached before the box opens, so if the view closes before the user
            // answers, the box is closed too.
            view.Closing += OnWindowClosing;
            void OnWindowClosing(object s, EventArgs e)
            {
                // messageBox is read when the view closes, not when the hook is declared. It
                // therefore sees the window assigned below, and it does nothing if the view closes
                // before that assignment.
                messageBox?.Dispatcher?.Invoke(new Action(() =>
                {
                    messageBox?.Close();
                }));
            };
            messageBox = WindowsManager.Instance.MessageAndErrorWindowsManagerObj.OpenMessageBoxWindow(alertProperties, windowToOpen, true, window);
        }

        /// <summary>
        /// Maps a single media flag to the word shown in the prompt, and returns null for anything
        /// else.
        /// </summary>
        private static string GetMediaFromRequest(CefMediaAccessPermissionTypes requestedPermissions)
        {
            switch (requestedPermissions)
            {
                case CefMediaAccessPermissionTypes.DeviceAudioCapture:
                    return "Microphone";
                case CefMediaAccessPermissionTypes.DeviceVideoCapture:
                    return "Camera";
                default:
                    break;
            }
            return null;
        }

    }
}
