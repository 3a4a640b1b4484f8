using System;
using System.Windows;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// Message window data with a title, text, game id and process name, all held as dependency
    /// properties so the view can bind to them.
    /// </summary>
    public class WindowQuestionMsgViewModel : BaseWindowViewModel
    {
        /// <summary>
        /// Owner type shared by all four registrations below; each name must match its wrapper
        /// property for bindings to work.
        /// </summary>
        private static readonly Type s_thisType = typeof(WindowQuestionMsgViewModel);

        //Data Properties
        public static readonly DependencyProperty MsgTitleProperty = DependencyProperty.Register("MsgTitle", typeof(string), s_thisType);
        public static readonly DependencyProperty MsgTextProperty = DependencyProperty.Register("MsgText", typeof(string), s_thisType);
        public static readonly DependencyProperty GameIDProperty = DependencyProperty.Register("GameID", typeof(string), s_thisType);
        public static readonly DependencyProperty ProcessNameProperty = DependencyProperty.Register("ProcessName", typeof(string), s_thisType);

        public WindowQuestionMsgViewModel()
            : base("WindowQuestionMsg")
        {
        }


        public string MsgTitle
        {
            get
            {
                return (string)GetValue(MsgTitleProperty);
            }
            set
            {
                SetValue(MsgTitleProperty, value);
            }
        }

        public string MsgText
        {
            get
            {
                return (string)GetValue(MsgTextProperty);
            }
            set
            {
                SetValue(MsgTextProperty, value);
            }
        }

        public string GameID
        {
            get
            {
                return (string)GetValue(GameIDProperty);
            }
            set
            {
                SetValue(GameIDProperty, value);
            }
        }

        public string ProcessName
        {
            get
            {
                return (string)GetValue(ProcessNameProperty);
            }
            set
            {
                SetValue(ProcessNameProperty, value);
            }
        }

    }
}
