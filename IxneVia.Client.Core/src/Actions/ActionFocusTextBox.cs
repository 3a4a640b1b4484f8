/*
 * Shows a text box and a companion canvas, then gives the text box keyboard focus with all its
 * text selected. The focus step runs on a one-shot 100 millisecond dispatcher timer rather than
 * directly after the visibility change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Threading;
using IxneVia.Client.BL;

namespace IxneVia.Client.Core.Actions
{
    public class ActionFocusTextBox : TriggerAction<UIElement>
    {
        #region Actions DependencyProperties

        private static readonly Type s_thisType = typeof (ActionFocusTextBox);

        public static readonly DependencyProperty TextBoxProperty =
            DependencyProperty.Register("TextBox", typeof (TextBox), s_thisType);

        public static readonly DependencyProperty GrayTriangleCanvasProperty =
            DependencyProperty.Register("GrayTriangleCanvas", typeof (Canvas), s_thisType);
        #endregion

        /// <summary>
        /// Replaced by a new timer on each Invoke.
        /// </summary>
        private DispatcherTimer m_FocusTimer = new DispatcherTimer();

        public TextBox TextBox
        {
            get { return (TextBox) GetValue(TextBoxProperty); }
            set { SetValue(TextBoxProperty, value); }
        }

        public Canvas GrayTriangleCanvas
        {
            get { return (Canvas) GetValue(GrayTriangleCanvasProperty); }
            set { SetValue(GrayTriangleCanvasProperty, value); }
        }

        protected override void Invoke(object parameter)
        {
            try
            {
                TextBox.Visibility = Visibility.Visible;
                // The canvas visibility is written only when it differs, while the text box is
                // always set to Visible.
                if (GrayTriangleCanvas.Visibility != Visibility.Visible)
                {
                    GrayTriangleCanvas.Visibility = Visibility.Visible;
                }

                // The delay lets the layout pass that applies the new Visibility run before Focus
                // is called, because an element that is not yet visible cannot take keyboard
                // focus.
                m_FocusTimer = new DispatcherTimer();
                m_FocusTimer.Interval = TimeSpan.FromMilliseconds(100);
                m_FocusTimer.Tick += (obj, e) =>
                                         {
                                             ((DispatcherTimer) obj).Stop();
                                             // This handler runs after Invoke returns, outside the
                                             // try block, so exceptions from Focus or SelectAll
                                             // are not caught there.
                                             TextBox.Focus();
                                             TextBox.SelectAll();
                                         };

                m_FocusTimer.Start();
            }
            catch (Exception ex)
            {
                WindowErrorMsg.ShowUnexpectedError(null, ex, "Focus textbox");
            }
        }
    }
}
