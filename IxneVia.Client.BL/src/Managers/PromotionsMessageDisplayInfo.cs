/*
 * Carries how and where a promotions message is shown: its URL, size limits, margins, target
 * window, style strings, display trigger filters and files to pre-cache. One constructor sets an
 * internal-window target with fixed defaults. The other reads a parsed JSON object and takes
 * defaults for most absent keys. It requires Url and TargetWindow, and also WindowName when the
 * target is internal_window. Properties are set only by the constructors, and both constructors
 * leave the three arrays non-null, though possibly empty.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.Client.BL.Managers
{
	public class PromotionsMessageDisplayInfo
	{
		/// <summary>
		/// Sizes default to 0..1280 by 0..720 with 10% horizontal and 20% vertical margins, the
		/// same defaults the JSON constructor uses. The style strings and the bublicon button name
		/// stay null.
		/// </summary>
		public PromotionsMessageDisplayInfo(string i_Url, string i_TargetWindowName)
		{
			Url = i_Url;
			ViewTarget = ePromoLayerViewTargetType.internal_window;
			TargetWindowName = i_TargetWindowName;

			MinWidth = 0;
			MinHeight = 0;
			MaxWidth = 1280;
			MaxHeight = 720;
			HorizontalMarginPercentage = 10;
			VerticalMarginPercentage = 20;
			IsBrowserUniformlyScaled = false;
			AllowedDisplayTriggers = new ePromoLayerDisplayTriggerType[] {};
			UnAllowedDisplayTriggers = new ePromoLayerDisplayTriggerType[] {};
			PreCacheFiles = new PreCacheFileInfo[] {};
		}

		public PromotionsMessageDisplayInfo(JavaScriptObject i_Data)
		{
			var dictionaryData = (Dictionary<string, object>)i_Data;
			Url = dictionaryData["Url"].ToString();
			// Each number goes through ToString and then int.Parse, so a JSON integer or a numeric
			// string both work; a fractional value such as 12.5 becomes "12.5" and throws
			// FormatException.
			MinWidth = dictionaryData.ContainsKey("MinWidth") ? int.Parse(dictionaryData["MinWidth"].ToString()) : 0;
			MinHeight = dictionaryData.ContainsKey("MinHeight") ? int.Parse(dictionaryData["MinHeight"].ToString()) : 0;
			MaxWidth = dictionaryData.ContainsKey("MaxWidth") ? int.Parse(dictionaryData["MaxWidth"].ToString()) : 1280;
			MaxHeight = dictionaryData.ContainsKey("MaxHeight") ? int.Parse(dictionaryData["MaxHeight"].ToString()) : 720;
			HorizontalMarginPercentage = dictionaryData.ContainsKey("HorizontalMarginPercentage") ? int.Parse(dictionaryData["HorizontalMarginPercentage"].ToString()) : 10;
			VerticalMarginPercentage = dictionaryData.ContainsKey("VerticalMarginPercentage") ? int.Parse(dictionaryData["VerticalMarginPercentage"].ToString()) : 20;;
			// TargetWindow is required: a missing key throws KeyNotFoundException and a name that
			// is not an exact enum member throws ArgumentException.
			ViewTarget = (ePromoLayerViewTargetType)Enum.Parse(typeof(ePromoLayerViewTargetType), dictionaryData["TargetWindow"].ToString());
			// Only the internal_window target reads a window name; for every other target
			// TargetWindowName stays null.
			if (ViewTarget == ePromoLayerViewTargetType.internal_window)
			{
				TargetWindowName = dictionaryData["WindowName"].ToString();
			}
			// These optional strings stay null when their key is absent, unlike the numeric
			// fields, which fall back to defaults.
			TargetButtonNameForBublicon = dictionaryData.ContainsKey("ButtonNameForBublicon") ? dictionaryData["ButtonNameForBublicon"].ToString() : null;
			AnimatedTitleTextID = dictionaryData.ContainsKey("AnimatedTitleTextID") ? dictionaryData["AnimatedTitleTextID"].ToString() : null;
			AnimatedTitleStyle = dictionaryData.ContainsKey("AnimatedTitleStyle") ? dictionaryData["AnimatedTitleStyle"].ToString() : null;
			MessageContainerStyle = dictionaryData.ContainsKey("MessageContainerStyle") ? dictionaryData["MessageContainerStyle"].ToString() : null;
			// A JSON boolean's ToString yields "True" or "False", which bool.Parse accepts
			// regardless of case.
			IsBrowserUniformlyScaled = dictionaryData.ContainsKey("IsBrowserUniformlyScaled") ? bool.Parse(dictionaryData["IsBrowserUniformlyScaled"].ToString()) : false;

			// An absent list becomes an empty array rather than null, so consumers can loop
			// without a null check; each element must exactly match an enum name.
			if (dictionaryData.ContainsKey("AllowedDisplayTriggers"))
			{
				var allowedDisplayTriggersArray = (JavaScriptArray)dictionaryData["AllowedDisplayTriggers"];
				AllowedDisplayTriggers = new ePromoLayerDisplayTriggerType[allowedDisplayTriggersArray.Count];
				for (int i = 0; i < allowedDisplayTriggersArray.Count; ++i)
				{
					AllowedDisplayTriggers[i] = (ePromoLayerDisplayTriggerType)Enum.Parse(typeof(ePromoLayerDisplayTriggerType), allowedDisplayTriggersArray[i].ToString());
				}
			}
			else
			{
				AllowedDisplayTriggers = new ePromoLayerDisplayTriggerType[] {};
			}

			if (dictionaryData.ContainsKey("UnAllowedDisplayTriggers"))
			{
				var unAllowedDisplayTriggersArray = (JavaScriptArray)dictionaryData["UnAllowedDisplayTriggers"];
				UnAllowedDisplayTriggers = new ePromoLayerDisplayTriggerType[unAllowedDisplayTriggersArray.Count];
				for (int i = 0; i < unAllowedDisplayTriggersArray.Count; ++i)
				{
					UnAllowedDisplayTriggers[i] = (ePromoLayerDisplayTriggerType)Enum.Parse(typeof(ePromoLayerDisplayTriggerType), unAllowedDisplayTriggersArray[i].ToString());
				}
			}
			else
			{
				UnAllowedDisplayTriggers = new ePromoLayerDisplayTriggerType[] {};
			}

			// Each entry must be an object with Id, MD5 and Url keys, or KeyNotFoundException is
			// thrown. Convert.ToString turns a null value into an empty string, and Failed is left
			// false.
			if (dictionaryData.ContainsKey("PreCacheFiles"))
			{
				var preCacheFilesArray = (JavaScriptArray)dictionaryData["PreCacheFiles"];
				PreCacheFiles = new PreCacheFileInfo[preCacheFilesArray.Count];
				for (int i = 0; i < preCacheFilesArray.Count; ++i)
				{
					PreCacheFiles[i] = new PreCacheFileInfo
					{
						Id = Convert.ToString(((Dictionary<string, object>)(JavaScriptObject)preCacheFilesArray[i])["Id"]),
						MD5 = Convert.ToString(((Dictionary<string, object>)(JavaScriptObject)preCacheFilesArray[i])["MD5"]),
						Url = Convert.ToString(((Dictionary<string, object>)(JavaScriptObject)preCacheFilesArray[i])["Url"]),
					};
				}
			}
			else
			{
				PreCacheFiles = new PreCacheFileInfo[] { };
			}
		}

		public string Url { get; private set; }
		public int MinWidth { get; private set; }
		public int MinHeight { get; private set; }
		public int MaxWidth { get; private set; }
		public int MaxHeight { get; private set; }
		public int HorizontalMarginPercentage { get; private set; }
		public int VerticalMarginPercentage { get; private set; }
		public ePromoLayerViewTargetType ViewTarget { get; private set; }
		public string TargetWindowName { get; private set; }
		public string TargetButtonNameForBublicon { get; private set; }
		public string AnimatedTitleTextID { get; private set; }
		public string AnimatedTitleStyle { get; private set; }
		public string MessageContainerStyle { get; private set; }
		public bool IsBrowserUniformlyScaled { get; private set; }
		public ePromoLayerDisplayTriggerType[] AllowedDisplayTriggers { get; private set; }
		public ePromoLayerDisplayTriggerType[] UnAllowedDisplayTriggers { get; private set; }
		public PreCacheFileInfo[] PreCacheFiles { get; private set; }
	}
}
