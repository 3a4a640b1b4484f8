/*
 * A tray menu read from JSON as a list of possibly nested items.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace IxneVia.BL.Interfaces.ODKv2
{
	[Serializable]
	public class ExtensionTrayMenu
	{
		[JsonProperty("menu_items")]
		public List<ExtensionTrayMenuItem> MenuItems
		{
			get;
			set;
		}
	}
}
