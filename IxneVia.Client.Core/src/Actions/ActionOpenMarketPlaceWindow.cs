/*
 * Opens the store through the login session's store adapter, passing an origin label, a restart
 * flag and the optional CategoryName and SectionName set on the action. A string trigger parameter
 * takes precedence as the origin; a null one falls back to the bound Origin property.
 */
using System;
using System.Windows;
using System.Windows.Interactivity;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Windows;
using IxneVia.Client.Core.Utils;
using IxneVia.Client.BL;
using IxneVia.Client.BL.ObjectModel;

namespace IxneVia.Client.Core.Actions
{
	public class ActionOpenMarketPlaceWindow : TriggerAction<UIElement>
	{
		private static readonly Type s_thisType = typeof(ActionOpenMarketPlaceWindow);
		public static readonly DependencyProperty OriginProperty = DependencyProperty.Register("Origin", typeof(string), s_thisType);

		public string Origin
		{
			get { return (string)GetValue(OriginProperty); }
			set { SetValue(OriginProperty, value); }
		}

		protected override void Invoke(object parameter)
		{
			this.InvokeManual(parameter as string);
		}

		/// <summary>
		/// i_Restart defaults to false, so trigger-driven opens never request a restart.
		/// </summary>
		public void InvokeManual(string i_Origin, bool i_Restart = false)
		{
			if(i_Origin == null)
				i_Origin = Origin;

			LoginSession.Instance.IxneviaStoreAdapter.ShowStore(i_Origin, i_Restart, this.CategoryName, this.SectionName);
		}

		public string CategoryName { get; set; }
		public string SectionName { get; set; }
	}
}
