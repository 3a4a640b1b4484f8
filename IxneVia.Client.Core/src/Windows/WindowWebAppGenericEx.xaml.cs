/*
 * Generic web-app window whose view model is chosen by window ID. For three specific window IDs,
 * the first visit wraps the home page in a promotion page, and the promotion is then marked as
 * viewed in saved settings.
 */
using System;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.Core.Data;
using IxneVia.Client.Core.ViewModels;

namespace IxneVia.Client.Core.Windows
{
	/// <summary>
	/// Interaction logic for WindowWebAppGenericEx.xaml
	/// </summary>
	public partial class WindowWebAppGenericEx : WindowWebAppGenericBase
	{
		#region Fields
		#endregion
		#region C'Tor, D'Tor

		public WindowWebAppGenericEx(eWindowID i_WindowID)
		{
			WindowID = i_WindowID;
			DataContext = ApplicationDataManager.Instance.ApplicationModel.ViewModelsManager.WebAppGenericExVM(WindowID);
			InitializeComponent();
			initializeViewModelProperties();

			//- rom special flow
			if (WindowID == eWindowID.RiftPlanarCharge_Enhanced
				|| WindowID == eWindowID.RoM_CashBuy_CynoZa
				|| WindowID == eWindowID.WildStar_Promotion)
			{
				//- first time user go to game and store is opened
				if (SettingsBL.StaticGeneral.ViewedROMBuyCashPromotion.Value == false)
				{
					// The ? and = characters are percent-encoded so the original URL survives as a
					// single Redirect query value; for example a.html?x=1 becomes a.html%3Fx%3D1.
					BrowserHomePage = "http://promo.example/RoM/RoMDiamondsPromotion.html?Redirect=" + BrowserHomePage.Replace("?", "%3F").Replace("=", "%3D");
				}
				SettingsBL.StaticGeneral.ViewedROMBuyCashPromotion.Value = true;
				SettingsBL.StaticGeneral.SaveAsync();
			}
		}
		#endregion
	}
}
