using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace IxneVia.Client.CommonUtils.IxneviaAPI.DTOs.Analytics
{
	public class GraphDataResult
	{
		public Dictionary<DateTime, double> Values;

		/// <summary>
		/// Builds {"data":[{"date":"2024_03_07","value":1.5}]}; month and day are zero-padded, the
		/// year is not.
		/// </summary>
		public JObject GetAsJavascriptObject()
		{
			JObject jObject = new JObject();
			JArray jArray = new JArray();
			jObject.Add("data", jArray);
			foreach (KeyValuePair<DateTime, double> value in Values)
			{
				JObject jObject2 = new JObject();
				// A year below 1000 would print fewer than four digits here.
				jObject2["date"] = $"{value.Key.Year}_{value.Key.Month:D2}_{value.Key.Day:D2}";
				jObject2["value"] = value.Value;
				jArray.Add(jObject2);
			}
			return jObject;
		}

		/// <summary>
		/// Fills two parallel arrays in dictionary order; index i of dates matches index i of
		/// values.
		/// </summary>
		public void GetOldFormat(out string[] tmpdates, out double[] tmpvalues)
		{
			List<string> list = new List<string>();
			List<double> list2 = new List<double>();
			foreach (KeyValuePair<DateTime, double> value in Values)
			{
				// Same yyyy_MM_dd shape as the JSON form, but padded to four-digit years.
				list.Add(value.Key.ToString("yyyy_MM_dd"));
				list2.Add(value.Value);
			}
			tmpdates = list.ToArray();
			tmpvalues = list2.ToArray();
		}
	}
}
