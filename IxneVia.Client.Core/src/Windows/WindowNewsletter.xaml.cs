/*
 * Code-behind for the newsletter window: once its template is applied, it sets the browser home
 * page to the view model's current partner newsletter URL and navigates there. The DataContext
 * must already be a WindowNewsletterViewModel when OnApplyTemplate runs.
 */
using System.Windows;

using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.CommonUtils;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.Client.BL;
using IxneVia.Client.Core.Utils;
using IxneVia.Client.Core.Commands;
using IxneVia.BL.Interfaces.Web;
using System;
using IxneVia.Client.Core.ODKv2;

namespace IxneVia.Client.Core.Windows
{
	public partial class WindowNewsletter
	{
		#region Static Fields
	
		private static readonly System.Type s_thisType = typeof(WindowNewsletter);

		#endregion	// Static Fields



		#region Constructor
		public WindowNewsletter()
		{
			InitializeComponent();
		}
		#endregion	// Constructor



		#region Protected Methods
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			BrowserHomePage = (this.DataContext as WindowNewsletterViewModel).CurrentPartnerNewsletterURL;
			GotoHomepage();
		}
		#endregion	//Protected Methods
	}
}
