using System;
using System.Windows;
using Ixnevia.Cef;
using Ixnevia.Cef.Browser.Views.Controls.WPF;
using IxneVia.BL.Interfaces.Web;

namespace CEFBrowserView
{
    /// <summary>
    /// The browser control under the names the older windows and app APIs use: an IBrowserView
    /// that browses to an address through the WPF browser view's web browser, and raises that
    /// browser's finished loads, server errors (500) and page script calls with the older event
    /// arguments.
    /// </summary>
    public abstract class BrowserView : ControlBrowserViewBase, IBrowserView
    {
        protected BrowserView()
        {
            WebBrowser.FinishLoading += (s, e) => FinishLoading?.Invoke(this, toOlderArgs(e));
            WebBrowser.ReachedError500 += (s, e) => ReachedError500?.Invoke(this, toOlderArgs(e));
            WebBrowser.OnRunJavascriptCallback += i_Info => OnRunJavascriptCallback?.Invoke(i_Info.ObjectName, i_Info.FunctionName, i_Info.Parameters);
        }

        /// <summary>
        /// A page script's call to the program, as the older promotion pages listen for it.
        /// </summary>
        public event RunJavascriptCallback OnRunJavascriptCallback;

        public event EventHandler<NewLoadingEventArgs> FinishLoading;

        public event EventHandler<NewLoadingEventArgs> ReachedError500;

        /// <summary>
        /// The nearest element above i_Child (logical tree first, then the visual tree) that is a T,
        /// or null.
        /// </summary>
        public static T FindParentOfType<T>(DependencyObject i_Child) where T : class
        {
            DependencyObject parent = i_Child.GetParentObject();
            while (parent != null && !(parent is T))
            {
                parent = parent.GetParentObject();
            }

            return parent as T;
        }

        public void NavigateTo(string i_Url)
        {
            WebBrowser.Navigate(i_Url);
        }

        public void BrowseToUrl(string i_Url)
        {
            NavigateTo(i_Url);
        }

        private static NewLoadingEventArgs toOlderArgs(Ixnevia.Cef.Browser.Views.NewLoadingEventArgs i_Args)
        {
            long.TryParse(i_Args.FrameId, out long frameId);
            return new NewLoadingEventArgs
            {
                FrameId = frameId,
                Url = i_Args.Url,
                IsMainFrame = i_Args.IsMainFrame,
                ErrorCode = i_Args.ErrorCode,
                IsErrorPage = i_Args.IsErrorPage
            };
        }
    }
}
