/*
 * Gathers machine and session details for log reports. GetSystemInfo adds screen count and
 * per-monitor name, primary flag, bounds and DPI under a lock whenever SystemInfo.Create() returns
 * info without monitors. GetInfo builds a dictionary keyed by eInfo names from that info and from
 * LoginSession services. Each group sits in its own try, so a failing source only drops the keys
 * still to come in that group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.BL.IxneviaAdapter;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.Client.BL.Framework.Logging
{
	public class LoggerHelper : IAdditionalInfo
	{
		public static SystemInfo GetSystemInfo()
		{
			SystemInfo info = SystemInfo.Create();
			if (info.Monitors != null)
			{
				return info;
			}
			// Re-checks Monitors inside the lock before filling it.
			lock (_sync)
			{
				try
				{
					info.NumberOfScreens = System.Windows.Forms.Screen.AllScreens.Length;
				}
				catch
				{
				}
				if (info.Monitors == null)
				{
					try
					{
						// The list is set before the loop, so a failure partway through leaves the
						// monitors gathered so far.
						info.Monitors = new List<MonitorInfo>();
						System.Windows.Forms.Screen[] allScreens = System.Windows.Forms.Screen.AllScreens;
						for (int i = 0; i < allScreens.Length; i++)
						{
							uint dpiX;
							uint dpiY;
							MonitorInfo mInfo = new MonitorInfo
							{
								Name = ScreenInterrogatory.DeviceFriendlyName(allScreens[i]),
								IsMain = allScreens[i].Primary,
								Resolution = allScreens[i].Bounds.Size,
								Location = allScreens[i].Bounds.Location
							};
							// Both values start at the standard 96 DPI, so a failing query
							// normally reports 96.
							dpiX = 96U;
							dpiY = 96U;
							try
							{
								ScreenInterrogatory.GetDpi(allScreens[i], DpiType.Effective, out dpiX, out dpiY);
							}
							catch
							{
							}
							mInfo.Dpix = (int)dpiX;
							mInfo.Dpiy = (int)dpiY;
							info.Monitors.Add(mInfo);
						}
					}
					catch
					{
					}
				}
			}
			return info;
		}

		public IDictionary<string, object> GetInfo()
		{
			// Dictionary.Add throws on a repeated key, which would skip the rest of that group.
			Dictionary<string, object> additionalInfoDict = new Dictionary<string, object>();
			SystemInfo systemInfo = LoggerHelper.GetSystemInfo();
			try
			{
				try
				{
					additionalInfoDict.Add(eInfo.OSVersion.ToString(), systemInfo.OS);
					additionalInfoDict.Add(eInfo.OSBuild.ToString(), systemInfo.OSBuild);
					additionalInfoDict.Add(eInfo.OSReleaseId.ToString(), systemInfo.OSReleaseId);
					if (LoginSession.Instance.SettingsManager != null)
					{
						additionalInfoDict.Add(eInfo.BrowserDisplayScaleFactor.ToString(), LoginSession.Instance.SettingsManager.MainWindowDPI);
					}
					additionalInfoDict.Add(eInfo.NetFramework.ToString(), systemInfo.NetFramework);
					if (LoginSession.Instance.IxneviaService != null)
					{
						string machineGuid = LoginSession.Instance.IxneviaService.API?.MachineGuid;
						additionalInfoDict.Add(eInfo.MachineGuid.ToString(), (machineGuid != null) ? machineGuid.ToString() : null);
					}
				}
				catch
				{
				}
				try
				{
					additionalInfoDict.Add(eInfo.CPUInfo.ToString(), systemInfo.CPU);
					// Appends ", " after each name, then trims the last two characters. GPUs A and
					// B give "A, B", and no GPUs give an empty string.
					string gpusInfo = GpusInfo.Gpus.Aggregate("", (string current, GpuInfo gpu) => current + gpu.Name + ", ");
					if (gpusInfo.Length > 0)
					{
						gpusInfo = gpusInfo.Substring(0, gpusInfo.Length - 2);
					}
					additionalInfoDict.Add(eInfo.GPU.ToString(), gpusInfo);
					try
					{
						string gpusDriverInfo = GpusInfo.Gpus.Aggregate("", (string current, GpuInfo gpu) => current + gpu.DriverVersion + ", ");
						if (gpusDriverInfo.Length > 0)
						{
							gpusDriverInfo = gpusDriverInfo.Substring(0, gpusDriverInfo.Length - 2);
						}
						additionalInfoDict.Add(eInfo.GPUDriver.ToString(), gpusDriverInfo);
					}
					catch
					{
					}
					try
					{
						// Treats MemorySize as a byte count and converts it to GB with two
						// decimals. For example, "17179869184" becomes "16GB". A non-numeric value
						// only drops this key.
						additionalInfoDict.Add(eInfo.RAMSize.ToString(), Math.Round(long.Parse(systemInfo.MemorySize) / 1024.0 / 1024.0 / 1024.0, 2).ToString() + "GB");
					}
					catch
					{
					}
					if (LoginSession.Instance.WindowsManagerBL != null)
					{
						additionalInfoDict.Add(eInfo.Resolution.ToString(), LoginSession.Instance.WindowsManagerBL.ResolutionManager.EffectiveResoltuionString);
					}
				}
				catch
				{
				}
				try
				{
					// A null Monitors list throws here, which drops the monitor, screen count and
					// laptop entries.
					string monitorsInfo = systemInfo.Monitors.Aggregate("", (string current, MonitorInfo monitor) => current + monitor.Name + ", ");
					if (monitorsInfo.Length > 0)
					{
						monitorsInfo = monitorsInfo.Substring(0, monitorsInfo.Length - 2);
					}
					additionalInfoDict.Add(eInfo.Monitors.ToString(), monitorsInfo);
					additionalInfoDict.Add(eInfo.NumberOfScreens.ToString(), systemInfo.NumberOfScreens);
					additionalInfoDict.Add(eInfo.IsLaptop.ToString(), systemInfo.IsLaptop);
				}
				catch
				{
				}
				try
				{
					// Records an MD5 hash of the user name rather than the name itself.
					additionalInfoDict.Add(eInfo.Username.ToString(), HashAlgorithmHelper.ComputeMD5Hash(Environment.UserName, true));
					additionalInfoDict.Add(eInfo.IxneviaVersion.ToString(), LoginSession.CurrentVersion);
					ClientIxneviaInfo currentSession = ClientIxneviaInfo.CurrentSession;
					// An empty channel is reported as "Regular".
					additionalInfoDict.Add(eInfo.IxneviaChannel.ToString(), string.IsNullOrEmpty(currentSession.ChannelLM) ? "Regular" : currentSession.ChannelLM);
					string gameTitle = LoginSession.Instance.GamesManager.GetMostRecentlyPlayedGameTitleBySettings();
					additionalInfoDict.Add("MostRecentGame", gameTitle);
				}
				catch
				{
				}
				try
				{
					IxneviaAccount user = LoginSession.Instance.CurrentUser;
					if (user != null)
					{
						additionalInfoDict.Add(eInfo.IxneviaUsername.ToString(), user.UserName);
					}
				}
				catch (Exception)
				{
				}
				try
				{
					IEnumerable<ExtensionData> extensions = LoginSession.Instance.ExtensionDataManager.GetStoreExtensions();
					string selectedExtension = LoginSession.Instance.PackageManager.GetBundledExtension();
					// Matches the bundled extension by UID. With no match, the entry becomes just
					// ", ".
					ExtensionData bundled = extensions.FirstOrDefault((ExtensionData ext) => ext.UID == selectedExtension);
					additionalInfoDict.Add(eInfo.BundledExtensionInfo.ToString(), ((bundled != null) ? bundled.DisplayName : null) + ", " + ((bundled != null) ? bundled.Metadata.Version?.ToString() : null));
					// Lists store extensions one per line, using each entry's ToString.
					additionalInfoDict.Add(eInfo.ExtensionInfo.ToString(), string.Join(Environment.NewLine, extensions));
				}
				catch
				{
				}
				try
				{
					additionalInfoDict.Add("Short Date", DateTime.Now.ToShortDateString());
					additionalInfoDict.Add("Time", DateTime.Now.ToLongTimeString());
				}
				catch
				{
				}
			}
			catch
			{
			}
			return additionalInfoDict;
		}

		private static object _sync = new object();
	}
}
