using System;
using System.ComponentModel;
using System.Windows;
using IxneVia.Client.Core.ViewModels;

namespace IxneVia.Client.Core.Windows
{
    public partial class WindowBase
    {
        /// <summary>
        /// An app's window takes the state its view model asks for (minimized, hidden, shown) and
        /// reports the state the user gives it back to the view model.
        /// </summary>
        partial void followODKViewModel(object i_OldDataContext, object i_NewDataContext)
        {
            WindowODKGenericViewModel oldViewModel = i_OldDataContext as WindowODKGenericViewModel;
            WindowODKGenericViewModel newViewModel = i_NewDataContext as WindowODKGenericViewModel;
            DependencyPropertyDescriptor state = DependencyPropertyDescriptor.FromProperty(WindowODKGenericViewModel.IxneviaWindowStateProperty, typeof(WindowODKGenericViewModel));
            if (oldViewModel != null)
            {
                state.RemoveValueChanged(oldViewModel, odkViewModelStateChanged);
                StateChanged -= odkWindowStateChanged;
                Closed -= odkWindowClosed;
            }

            if (newViewModel != null)
            {
                state.AddValueChanged(newViewModel, odkViewModelStateChanged);
                StateChanged += odkWindowStateChanged;
                Closed += odkWindowClosed;
            }
        }

        private void odkViewModelStateChanged(object sender, EventArgs e)
        {
            switch (((WindowODKGenericViewModel)sender).IxneviaWindowState)
            {
                case eOWWindowState.Minimized:
                    WindowState = WindowState.Minimized;
                    break;
                case eOWWindowState.Hidden:
                    Hide();
                    break;
                case eOWWindowState.Normal:
                case eOWWindowState.Maximized:
                    if (IsLoaded && !IsVisible && !IsClosing)
                    {
                        Show();
                    }

                    if (WindowState == WindowState.Minimized)
                    {
                        WindowState = WindowState.Normal;
                    }

                    break;
            }
        }

        private void odkWindowStateChanged(object sender, EventArgs e)
        {
            (DataContext as WindowODKGenericViewModel)?.OnWindowStateChanged(WindowState == WindowState.Minimized, IsVisible);
        }

        private void odkWindowClosed(object sender, EventArgs e)
        {
            (DataContext as WindowODKGenericViewModel)?.OnWindowClosed();
        }
    }
}
