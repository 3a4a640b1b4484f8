using System.Windows;
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// For a window that needs a signed-in service: the sign-in state its view follows (the
    /// marketplace's chat sign-in, the Facebook feed's).
    /// </summary>
    public partial class BaseWindowViewModel
    {
        public static readonly DependencyProperty LoginStateProperty = DependencyProperty.Register("LoginState", typeof(eViewLoginState), typeof(BaseWindowViewModel));

        public eViewLoginState LoginState
        {
            get { return (eViewLoginState)GetValue(LoginStateProperty); }
            set { SetValue(LoginStateProperty, value); }
        }
    }
}
