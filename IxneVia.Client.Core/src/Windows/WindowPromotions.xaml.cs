using System;

using System.Windows;
using IxneVia.Client.Core.ViewModels;

namespace IxneVia.Client.Core.Windows
{
	/// <summary>
	/// Interaction logic for WindowPromotions.xaml
	/// </summary>
	public partial class WindowPromotions : WindowBase
	{
        /// <summary>
        /// Not read anywhere in this class.
        /// </summary>
        private static readonly Type s_thisType = typeof(WindowPromotions);

		public WindowPromotions()
		{
			InitializeComponent();
            // The message that the view model's CanShow readied is shown in this window's browser:
            // handing the browser over loads the message's page.
            PromoLayerMessageViewModel message = (DataContext as WindowPromotionViewModel)?.PromoLayerMessageVM;
            if (message != null)
            {
                message.MessageBrowser = PromotionBrowser;
            }
        }
    }
}
