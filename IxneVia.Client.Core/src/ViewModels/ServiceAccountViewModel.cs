/*
 * Plain settable data pairing an account service with the icon style, title, category and stack
 * position used to present it.
 */
using System.Windows;
using Ixnevia.Login;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.DataStructures;

namespace IxneVia.Client.Core.ViewModels
{
	public class ServiceAccountViewModel
	{
		public IAccountService AccountService
		{
			get;
			set;
		}
		
		public Style IconStyle
		{
			get;
			set;
		}

		public string Title
		{
			get;
			set;
		}

		public string Category
		{
			get;
			set;
		}

		public int StackPlace
		{
			get;
			set;
		}
	}
}
