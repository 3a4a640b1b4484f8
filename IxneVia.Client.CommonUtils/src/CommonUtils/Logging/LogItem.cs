/*
 * Builds one error report, either from an exception or from a caller-given id and message, and
 * collects machine and user details when it is constructed. Each gathered field has its own
 * try/catch, so one failing lookup leaves "Unknown" (or -1 for the team id) and the rest of the
 * report survives. saveToString writes the fields as prefixed "Name: value" lines. The static
 * getEId, getMessage and getTypeId read single fields back from that text by searching for the
 * prefix, so they depend on the field order that saveToString writes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace IxneVia.Client.CommonUtils.Logging
{
	public class LogItem
	{
		private static readonly string k_FieldPrefix = "Ixnevia___LI___";

		#region static methods
		/// <summary>
		/// Turns the chained stack traces into a compact id. Each frame line containing "(" keeps
		/// the text before it, drops everything up to its last space and keeps only the last two
		/// dot-separated parts, and the results are joined with "_". Example: "at A.B.C.Run(Object
		/// x)" becomes "at A.B.C.Run", then "A.B.C.Run", then "C.Run". Lines without "(", such as
		/// the dashed separators, are skipped.
		/// </summary>
		public static string getExceptionId(Exception i_Exception)
		{
			string[] stackTrace = getStackTrace(i_Exception).Split('\n');
			StringBuilder result = new StringBuilder();

			foreach (var stackLine in stackTrace)
			{
				string currLine = stackLine.Trim();

				if (currLine.Contains("("))
				{
					int endIndex = currLine.IndexOf("(");
					currLine = currLine.Substring(0, endIndex);

					// for every space, remove all preceding string 
					// to convert: "at System.Runtime.CompilerServices.ExecutionScope.Run(Object g, ContextCallback callback)"
					// to result: "Run"
					while (currLine.Contains(" "))
					{
						currLine = currLine.Substring(currLine.IndexOf(" ") + 1);
					}

					if (currLine.Contains("."))
					{
						// to convert:  "Vendor.Games.SamplePlugin.Game.SyncRenderer.Internal.SwapChainFactory.CreateSwapChain3DTest0"
						// to result:   "SwapChainFactory.CreateSwapChain3DTest0" // only last 2
						int minimalDotCount = 2;
						int dotCount = currLine.Split('.').Length;
						// The count is of parts, not dots: "A.B.C.Run" gives 4, so the loop strips
						// two leading parts and stops at "C.Run".
						while (dotCount > minimalDotCount)
						{
							currLine = currLine.Substring(currLine.IndexOf('.') + 1);
							dotCount--;
						}
					}
					result.Append(currLine + "_");
				}
			}

			if (result.Length > 0)
			{
				// Drops the trailing "_"; a chain with no frame lines gives an empty id.
				result.Remove(result.Length - 1, 1);
			}
			return result.ToString();
		}

		private static string getStackTrace(Exception i_Exception)
		{
			StringBuilder i_StackTrace = new StringBuilder();
			// Inserting at the front puts the innermost exception's trace first, and each trace is
			// followed by a dashed separator line.
			for (Exception curr = i_Exception; curr != null; curr = curr.InnerException)
			{
				i_StackTrace.Insert(0, curr.StackTrace + "\n-------------------------------------------------\n");
			}

			return i_StackTrace.ToString();
		}

		private string getMessage(Exception i_Exception)
		{
			StringBuilder stackTrace = new StringBuilder();
			for (Exception currException = i_Exception; currException != null; currException = currException.InnerException)
			{
				// Same ordering as getStackTrace: the innermost message comes first, one "*
				// message" line per exception.
				stackTrace.Insert(0, "* " + currException.Message + "\n");
			}

			return stackTrace.ToString();
		}

		internal static string getUserId()
		{
			try
			{
				// A missing key or value returns "None", and so does any exception while reading.
				using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Ixnevia\Ixnevia\", false))
				{
					object value = null;
					if (key != null)
					{
						value = key.GetValue(@"OW_Name");
					}
					if (value == null)
					{
						return "None";
					}
					else
					{
						return value.ToString();
					}
				}
			}
			catch (Exception)
			{
				return "None";
			}
		}

		private int getTeamId()
		{
			// A missing key or value gives 0. Errors here propagate, including a value
			// Convert.ToInt32 cannot parse, and initAdditionalInfo turns them into -1.
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\LogIxnevia", false))
			{
				object value = null;
				if (key != null)
				{
					value = key.GetValue("OWLTI");
				}
				if (value == null)
				{
					return 0;
				}
				else
				{
					return Convert.ToInt32(value);
				}
			}
		}

		/// <summary>
		/// Milliseconds since 1970-01-01 UTC; for example, 1970-01-01 00:00:01 UTC gives 1000.
		/// EDate comes from DateTime.UtcNow, so both operands are UTC.
		/// </summary>
		private static long getEpoch(DateTime i_Date)
		{
			return (long)(i_Date - (
				new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc))).TotalMilliseconds;
		}
		#endregion static functions
		#region constructors

		/// <summary>
		/// Used when no exception object is at hand: the id and message are taken as given and
		/// StackTrace stays empty.
		/// </summary>
		public LogItem(
			string i_ExceptionID,
			string i_Message,
			string i_SubSystem,
			int i_ScreenWidth,
			int i_ScreenHeight,
			string i_VersionId,
			string i_PrevTrace,
			bool i_InGame,
			string i_LastGame,
			string i_Extra,
			string i_TypeId)
		{
			// For example, 1920 and 1080 give "1920x1080".
			Resolution = i_ScreenWidth.ToString() + "x" + i_ScreenHeight.ToString();
			SubSystem = i_SubSystem;

			initAdditionalInfo();

			EId = i_ExceptionID;
			StackTrace = string.Empty;
			Message = i_Message;
			VersionId = i_VersionId;
			PrevTrace = i_PrevTrace;
			InGame = i_InGame;
			LastGame = i_LastGame;
			Extra = i_Extra;
			TypeId = i_TypeId;
		}

		public LogItem(
			Exception i_Exception,
			string i_SubSystem,
			int i_ScreenWidth,
			int i_ScreenHeight,
			string i_VersionId,
			string i_PrevTrace,
			bool i_InGame,
			string i_LastGame,
			string i_Extra,
			string i_TypeId)
		{
			Resolution = i_ScreenWidth.ToString() + "x" + i_ScreenHeight.ToString();
			SubSystem = i_SubSystem;

			initAdditionalInfo();

			// Each derived field is guarded separately, so a failure in one still keeps the
			// others.
			try
			{
				EId = getExceptionId(i_Exception);
			}
			catch (Exception)
			{
				EId = "Unknown";
			}
			try
			{
				StackTrace = getStackTrace(i_Exception);
			}
			catch (Exception)
			{
				StackTrace = "Unknown";
			}
			try
			{
				Message = getMessage(i_Exception);
			}
			catch (Exception)
			{
				Message = "Unknown";
			}
			VersionId = i_VersionId;
			PrevTrace = i_PrevTrace;
			InGame = i_InGame;
			LastGame = i_LastGame;
			Extra = i_Extra;
			TypeId = i_TypeId;
		}

		/// <summary>
		/// Fills the machine and user fields shared by both constructors. RandomId is a new GUID
		/// for each item, and EDate is the creation time in UTC.
		/// </summary>
		private void initAdditionalInfo()
		{
			try
			{
				NetFrameworks = OSInfoHelper.AvailableDotNetVersionsInstalled();
			}
			catch (Exception)
			{
				NetFrameworks = "Unknown";
			}
			try
			{
				UserId = getUserId();
			}
			catch (Exception)
			{
				UserId = "Unknown";
			}
			try
			{
				RandomId = Guid.NewGuid().ToString();
			}
			catch (Exception)
			{
				RandomId = "Unknown";
			}
			try
			{
				OSLanguage = CultureInfo.InstalledUICulture.Name;
			}
			catch (Exception)
			{
				OSLanguage = "Unknown";
			}
			EDate = DateTime.UtcNow;
			try
			{
				TeamId = getTeamId();
			}
			catch (Exception)
			{
				TeamId = -1;
			}
			try
			{
				OS = OSInfoHelper.GetOSInfo();
			}
			catch (Exception)
			{
				OS = "Unknown";
			}
		}
		#endregion constructors


		/// <summary>
		/// Writes one line per field, each starting with k_FieldPrefix. A multi-line stack trace or
		/// message stays intact, because the readers below cut each field at the next prefix. EDate
		/// is written twice: as current-culture text and as epoch milliseconds.
		/// </summary>
		public string saveToString()
		{
			StringBuilder lines = new StringBuilder();
			lines.AppendLine(k_FieldPrefix + "OS: " + OS);
			lines.AppendLine(k_FieldPrefix + "Resolution: " + Resolution);
			lines.AppendLine(k_FieldPrefix + "NetFrameworks: " + NetFrameworks);
			lines.AppendLine(k_FieldPrefix + "EId: " + EId);
			lines.AppendLine(k_FieldPrefix + "StackTrace: " + StackTrace);
			lines.AppendLine(k_FieldPrefix + "SubSystem: " + SubSystem);
			lines.AppendLine(k_FieldPrefix + "Message: " + Message);
			lines.AppendLine(k_FieldPrefix + "OSLanguage: " + OSLanguage);
			lines.AppendLine(k_FieldPrefix + "UserId: " + UserId);
			lines.AppendLine(k_FieldPrefix + "RandomId: " + RandomId);
			lines.AppendLine(k_FieldPrefix + "VersionId: " + VersionId);
			lines.AppendLine(k_FieldPrefix + "ENiceDate: " + EDate.ToString());
			lines.AppendLine(k_FieldPrefix + "EDate: " + getEpoch(EDate).ToString());
			lines.AppendLine(k_FieldPrefix + "TeamId: " + TeamId.ToString());
			lines.AppendLine(k_FieldPrefix + "PrevTrace: " + PrevTrace);
			lines.AppendLine(k_FieldPrefix + "InGame: " + InGame.ToString());
			lines.AppendLine(k_FieldPrefix + "LastGame: " + LastGame);
			lines.AppendLine(k_FieldPrefix + "Extra: " + Extra);
			lines.AppendLine(k_FieldPrefix + "TypeId: " + TypeId);

			return lines.ToString();
		}

		public static string getEId(string i_Item)
		{
			string prefix = k_FieldPrefix + "EId: ";
			// Takes everything after "EId: " up to the next field prefix and trims trailing
			// whitespace, including the line break. In saveToString output StackTrace follows EId,
			// so a later prefix exists to cut at.
			string result = i_Item.Substring(i_Item.IndexOf(prefix) + prefix.Length);
			result = result.Substring(0, result.IndexOf(k_FieldPrefix));
			return result.TrimEnd();
		}

		public static string getMessage(string i_Item)
		{
			string prefix = k_FieldPrefix + "Message: ";
			// Cut the same way as getEId. OSLanguage follows Message, so the message's own line
			// breaks are kept and only trailing whitespace is trimmed.
			string result = i_Item.Substring(i_Item.IndexOf(prefix) + prefix.Length);
			result = result.Substring(0, result.IndexOf(k_FieldPrefix));
			return result.TrimEnd();
		}

		public static string getTypeId(string i_Item)
		{
			string prefix = k_FieldPrefix + "TypeId: ";

			// TypeId is the last field saveToString writes, so usually no later prefix exists and
			// the rest of the text is returned trimmed. If the prefix is not found, the result is
			// an empty string.
			int prefixIndex = i_Item.IndexOf(prefix);
			if (prefixIndex > 0)
			{
				var substring = i_Item.Substring(prefixIndex + prefix.Length);
				var endIndex = substring.IndexOf(k_FieldPrefix);
				if (endIndex > 0)
				{
					var item = substring.Substring(0, endIndex);
					return item.TrimEnd();
				}
				return substring.TrimEnd();
			}

			return "";
		}

		public string OS { get; set; }

		public string Resolution { get; set; }

		public string NetFrameworks { get; set; }

		public string EId { get; set; }

		public string StackTrace { get; set; }

		public string SubSystem { get; set; }

		public string Message { get; set; }

		public string OSLanguage { get; set; }

		public string UserId { get; set; }

		public string RandomId { get; set; }

		public string VersionId { get; set; }

		public DateTime EDate { get; set; }

		public long TeamId { get; set; }

		public string PrevTrace { get; set; }

		public bool InGame { get; set; }

		public string LastGame { get; set; }

		public string Extra { get; set; }

		public string TypeId { get; set; }

	}
}
