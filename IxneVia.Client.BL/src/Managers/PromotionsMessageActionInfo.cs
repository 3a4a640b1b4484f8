/*
 * Describes a promotions message action: a trigger string and an action kind, built either
 * directly or from a parsed JSON object with Trigger, Action and an optional Params key. The
 * Read*Parameter methods look names up in the stored Params object. They return the caller's
 * default when Params was absent or lacks the name.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace IxneVia.Client.BL.Managers
{
	public class PromotionsMessageActionInfo
	{
		public const string k_AddIdName = "AppId";

		/// <summary>
		/// Null when the JSON had no Params key, or when the trigger/action constructor was used;
		/// every reader checks for this first.
		/// </summary>
		private JavaScriptObject m_Parameters;

		public PromotionsMessageActionInfo(string i_Trigger, ePromotionsMessageActionKind i_Action)
		{
			Trigger = i_Trigger;
			Action = i_Action;
		}

		public PromotionsMessageActionInfo(JavaScriptObject i_Data)
		{
			var dictionaryData = (Dictionary<string, object>)i_Data;
			Trigger = dictionaryData["Trigger"].ToString();
			// A missing Trigger or Action key throws KeyNotFoundException, and Enum.Parse throws
			// on a name that does not match an enum member exactly, since it is case-sensitive.
			Action = (ePromotionsMessageActionKind)Enum.Parse(typeof(ePromotionsMessageActionKind), dictionaryData["Action"].ToString());
			if (dictionaryData.ContainsKey("Params"))
			{
				m_Parameters = (JavaScriptObject)dictionaryData["Params"];
			}
		}

		public string ReadStringParameter(string i_Name, String i_DefaultValue = "")
		{
			if (m_Parameters != null && m_Parameters.ContainsKey(i_Name))
			{
				return m_Parameters[i_Name].ToString();
			}

			return i_DefaultValue;
		}

		public bool ReadBoolParameter(string i_Name, bool i_DefaultValue = false)
		{
			if (m_Parameters != null && m_Parameters.ContainsKey(i_Name))
			{
				// A stored bool is returned as is, a string such as "true" is parsed, and any
				// other string throws FormatException.
				return Convert.ToBoolean(m_Parameters[i_Name]);
			}

			return i_DefaultValue;
		}

        public int ReadIntParameter(string i_Name, int i_DefaultValue = 0)
        {
            if (m_Parameters != null && m_Parameters.ContainsKey(i_Name))
            {
                return Convert.ToInt32(m_Parameters[i_Name]);
            }

            return i_DefaultValue;
        }

        public string Trigger { get; private set; }
		public ePromotionsMessageActionKind Action { get; private set; }
	}
}
