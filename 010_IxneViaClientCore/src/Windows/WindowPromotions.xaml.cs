using System;

using System.Windows;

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
        }
    }
}
