using System;
using System.Windows;
using System.Windows.Input;
using IxneVia.Client.BL;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.Core.ViewModels
{
    public static class WindowExtensions
    {
        private static readonly ILogger s_Logger = IxneVia.Client.CommonUtils.Logging.LogHelper.GetLogger();

        /// <summary>
        /// Only drags on a pressed left button; the state is reset to Normal first so a maximized
        /// window can be moved.
        /// </summary>
        public static void DragMove(this Window i_Window, MouseButtonEventArgs i_Args)
        {
            try
            {
                if (i_Args.LeftButton == MouseButtonState.Pressed)
                {
                    i_Window.WindowState = WindowState.Normal;
                    i_Window.DragMove();
                }
            }
            catch( Exception ex )
            {
                // Exceptions are swallowed and logged; the extra message is added only while the
                // overlay is in the foreground.
                if (LoginSession.Instance.OverlayService.Model.InForeground)
                {
                    s_Logger.HandleCatch( ex, "Unable to dragmove while primary mouse down is not down");  
                }
                else
                {
                    s_Logger.HandleCatch( ex );
                }
            }
        }
    }
}
