/*
 * View model for the notification window, anchored to the bottom-right with no offset when it is
 * constructed. It exposes its notifications through a dependency property.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

namespace IxneVia.Client.Core.ViewModels
{
    public class WindowNotificationViewModel : BaseWindowViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Static initializers run in textual order, so this field must stay above the registration
        /// below. Otherwise the owner type would still be null when Register runs, and Register
        /// would throw.
        /// </summary>
        public static readonly Type s_ThisType = typeof(WindowNotificationViewModel);

        #region DP
        /// <summary>
        /// No metadata is supplied, so the collection is null until something assigns it.
        /// </summary>
        public static readonly DependencyProperty NotificationViewModelsProperty =
            DependencyProperty.Register(
                "NotificationViewModels",
                typeof(ObservableCollection<NotificationViewModel>), WindowNotificationViewModel.s_ThisType);
	 
        public ObservableCollection<NotificationViewModel> NotificationViewModels
		{
			get 
			{
				return (ObservableCollection<NotificationViewModel>)GetValue(WindowNotificationViewModel.NotificationViewModelsProperty);
			}
			set 
			{
				SetValue(WindowNotificationViewModel.NotificationViewModelsProperty, value); 
			}
		}
			
        
        #endregion

        /// <summary>
        /// The base constructor receives a fixed name for this window.
        /// </summary>
        public WindowNotificationViewModel() : base("WindowNotification")
        {
            // Bottom-right anchoring with zero X and Y deltas puts the window flush against that
            // corner.
            WindowProperties.SetSpecialAnchoring(eAnchorPosition.BottomRight, 0, 0);
        }
    }
}
