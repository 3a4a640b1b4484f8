/*
 * Keeps a form's normal size across maximize or minimize. SizeChanged compares the current window
 * state with the state seen on the previous call. Going from Normal to Maximized or Minimized
 * while visible saves RestoreBounds. Going back to Normal reapplies the saved size and clears it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Ixnevia.Cef.Browser.Views.Controls.Forms
{
    public class PreserveFormSizePatch
    {
        private readonly Form _form;
        /// <summary>
        /// Starts as Normal, the enum default, until the first SizeChanged call.
        /// </summary>
        private FormWindowState _prevWindowState;
        private Rectangle _restoreRectangle;

        public PreserveFormSizePatch(Form form)
        {
            _form = form;
        }

        public void SizeChanged()
        {
            var curState = _form.WindowState;

            if (WasMaximizedOrMinimized())
            {
                // RestoreBounds holds the normal-state bounds, since the form itself now has the
                // maximized or minimized size.
                _restoreRectangle = _form.RestoreBounds;
            }
            else if (WasRestored())
            {
                // Empty means nothing was saved, for example a form first shown maximized, so its
                // size is left alone.
                if (_restoreRectangle != Rectangle.Empty)
                {
                    _form.Size = _restoreRectangle.Size;
                }

                _restoreRectangle = Rectangle.Empty;
            }

            // Must run after both checks, which read the previous state.
            _prevWindowState = curState;
        }

        private bool WasMaximizedOrMinimized()
        {
            if (_prevWindowState != FormWindowState.Normal)
            {
                return false;
            }

            var wasMaximized = _form.WindowState == FormWindowState.Maximized;
            var wasMinimized = _form.WindowState == FormWindowState.Minimized;

            if (!wasMaximized && !wasMinimized)
            {
                return false;
            }

            // ignore maximized from start
            if (!_form.Visible)
            {
                return false;
            }

            return true;
        }

        private bool WasRestored()
        {
            // Only a change into Normal counts; a switch between Maximized and Minimized keeps the
            // saved bounds.
            if (_form.WindowState != FormWindowState.Normal)
            {
                return false;
            }

            var wasMaximized = _prevWindowState == FormWindowState.Maximized;
            var wasMinimized = _prevWindowState == FormWindowState.Minimized;

            if (!wasMaximized && !wasMinimized)
            {
                return false;
            }

            return true;
        }
    }
}
