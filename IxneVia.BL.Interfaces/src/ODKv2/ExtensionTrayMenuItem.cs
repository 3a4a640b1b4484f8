/*
 * One tray menu item from JSON, with a label, an id, an enabled flag and optional child items of
 * the same type.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace IxneVia.BL.Interfaces.ODKv2
{
	[Serializable]
	public class ExtensionTrayMenuItem
	{
		[JsonProperty("label")]
		public string Label
		{
			get;
			set;
		}

		[JsonProperty("id")]
		public string Id
		{
			get;
			set;
		}

		/// <summary>
		/// With IgnoreAndPopulate, a missing enabled reads as true and a true value is left out
		/// when writing.
		/// </summary>
		[JsonProperty("enabled", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate) ]
		[System.ComponentModel.DefaultValue(true)]
		public bool Enabled
		{
			get;
			set;
		}

		/// <summary>
		/// A null list is omitted from the output.
		/// </summary>
		[JsonProperty("sub_items", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public List<ExtensionTrayMenuItem> SubItems
		{
			get;
			set;
		}
	}
}
