/*
 * Holds graph values keyed by date and turns them into either a JSON object with a data array or
 * parallel date and value arrays.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace IxneVia.Client.CommonUtils.IxneviaAPI.DTOs.Analytics
{
	public class GraphDataResult
	{
		public Dictionary<DateTime, double> Values;

		/// <summary>
		/// Builds a JSON object whose data array holds date and value pairs. Values must be
		/// non-null, and entries follow dictionary enumeration order without sorting.
		/// </summary>
		public JObject GetAsJavascriptObject()
		{
			JObject jObject = new JObject();
			JArray jArray = new JArray();
			jObject.Add("data", jArray);
			foreach (KeyValuePair<DateTime, double> value in Values)
			{
				JObject point = new JObject();
				// Month and day are zero-padded, so month 3, day 7 ends in _03_07; the year is not
				// padded.
				point["date"] = $"{value.Key.Year}_{value.Key.Month:D2}_{value.Key.Day:D2}";
				point["value"] = value.Value;
				jArray.Add(point);
			}
			return jObject;
		}

		public void GetOldFormat(out string[] tmpdates, out double[] tmpvalues)
		{
			List<string> dateList = new List<string>();
			List<double> valueList = new List<double>();
			foreach (KeyValuePair<DateTime, double> value in Values)
			{
				// Uses the same underscore layout as the JSON form, but the format string pads the
				// year to four digits.
				dateList.Add(value.Key.ToString("yyyy_MM_dd"));
				valueList.Add(value.Value);
			}
			tmpdates = dateList.ToArray();
			tmpvalues = valueList.ToArray();
		}
	}
}
