using System.Windows;
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// What a window shows: its content (normal, sign-in, error) and, for a window that needs a
    /// signed-in service, the sign-in state its view follows.
    /// </summary>
    public partial class BaseWindowViewModel
    {
        public static readonly DependencyProperty WindowContentStateProperty = DependencyProperty.Register("WindowContentState", typeof(eWindowContentState), typeof(BaseWindowViewModel));

        public eWindowContentState WindowContentState
        {
            get { return (eWindowContentState)GetValue(WindowContentStateProperty); }
            set { SetValue(WindowContentStateProperty, value); }
        }

        public static readonly DependencyProperty LoginStateProperty = DependencyProperty.Register("LoginState", typeof(eViewLoginState), typeof(BaseWindowViewModel));

        public eViewLoginState LoginState
        {
            get { return (eViewLoginState)GetValue(LoginStateProperty); }
            set { SetValue(LoginStateProperty, value); }
        }
    }
}
