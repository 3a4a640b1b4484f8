using System;
using System.Windows;
using System.Windows.Interactivity;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core.Actions
{
    /// <summary>
    /// Opens the window of the given type through the window manager, under the given window ID
    /// when one is set (one window type may be opened under several IDs).
    /// </summary>
    public class ActionOpenWindow : TriggerAction<UIElement>
    {
        public static readonly Type s_ThisType = typeof(ActionOpenWindow);

        public static readonly DependencyProperty WindowTypeProperty = DependencyProperty.Register("WindowType", typeof(Type), s_ThisType);
        public static readonly DependencyProperty WindowIDProperty = DependencyProperty.Register("WindowID", typeof(object), s_ThisType);

        public Type WindowType
        {
            get { return (Type)GetValue(WindowTypeProperty); }
            set { SetValue(WindowTypeProperty, value); }
        }

        public object WindowID
        {
            get { return GetValue(WindowIDProperty); }
            set { SetValue(WindowIDProperty, value); }
        }

        protected override void Invoke(object parameter)
        {
            InvokeManual();
        }

        public void InvokeManual()
        {
            try
            {
                WindowsManager.Instance.OpenWindow(WindowType, true, WindowID);
            }
            catch (Exception exception)
            {
                WindowErrorMsg.ShowUnexpectedError(null, exception, "ActionOpenWindow");
            }
        }
    }
}
