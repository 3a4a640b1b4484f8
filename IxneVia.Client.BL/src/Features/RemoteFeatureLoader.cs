/*
 * Loads remote feature toggles from a JSON file and hands them to FeatureList as remote overrides.
 * The file is looked up in the subfolder whose name sorts last, inside a fixed folder under the
 * local extension path. LoadFeatures() runs TryLoadingFromRemoteConfig, which finds the file.
 * LoadFeatureFile then reads and deserializes it, and LoadFeatures(FeaturesFile) sorts each entry
 * into an enabled or disabled list. The static _lastFeaturesFile holds the path last handed to the
 * loader, so repeated calls skip a file already loaded. Failures are logged and swallowed, so
 * callers never see an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using IxneVia.Client.BL.ODKv2.Managers.DataManager;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Features;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.BL.Utils;

namespace IxneVia.Client.BL.Features
{
	public sealed class RemoteFeatureLoader
	{
		public static void LoadFeatures()
		{
			RemoteFeatureLoader.TryLoadingFromRemoteConfig();
		}

		private static bool TryLoadingFromRemoteConfig()
		{
			bool result;
			try
			{
				string ixneviaFolder = ExtensionDataManager.GetLocalExtensionPath();
				string extensionFolder = Path.Combine(ixneviaFolder, "ppagiehdogdjlomggmoejfamedbjggdggnjbilhe");
				if (!Directory.Exists(extensionFolder))
				{
					result = false;
				}
				else
				{
					DirectoryInfo extensionDirectory = new DirectoryInfo(extensionFolder);
					// Uses the default string ordering of folder names. A folder with no
					// subfolders makes Last throw InvalidOperationException, which the general
					// catch below logs as a warning.
					DirectoryInfo latestFolder = extensionDirectory.GetDirectories().OrderBy((DirectoryInfo d) => d.Name).Last<DirectoryInfo>();
					if (latestFolder == null)
					{
						result = false;
					}
					else
					{
						string featuresFilePath = Path.Combine(latestFolder.FullName, RemoteFeatureLoader.kFeaturesFile);
						// Compares paths only, not content, so a file edited in place is not read
						// again until the newest folder changes.
						if (RemoteFeatureLoader._lastFeaturesFile == featuresFilePath)
						{
							result = true;
						}
						else if (!File.Exists(featuresFilePath))
						{
							result = false;
						}
						else
						{
							// The path is recorded before loading. A file that fails to parse is
							// therefore still treated as loaded on later calls.
							RemoteFeatureLoader._lastFeaturesFile = featuresFilePath;
							// The stream is handed over to LoadFeatureFile, which disposes it.
							RemoteFeatureLoader.LoadFeatureFile(new FileStream(featuresFilePath, FileMode.Open, FileAccess.ReadWrite));
							result = true;
						}
					}
				}
			}
			catch (FileNotFoundException)
			{
				result = false;
			}
			catch (Exception ex)
			{
				logger.LogWarningEx("error reading features ", ex);
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Owns and disposes the stream. Empty content is skipped. Deserialization and override
		/// errors are logged only at verbose level.
		/// </summary>
		private static void LoadFeatureFile(Stream jsonStream)
		{
			try
			{
				if (jsonStream != null)
				{
					using (jsonStream)
					{
						using (StreamReader streamReader = new StreamReader(jsonStream))
						{
							string json = (streamReader != null) ? streamReader.ReadToEnd() : null;
							if (!string.IsNullOrEmpty(json))
							{
								RemoteFeatureLoader.LoadFeatures(JsonConvert.DeserializeObject<RemoteFeatureLoader.FeaturesFile>(json));
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				logger.LogVerboseEx("load feature json error", e);
			}
		}

		/// <summary>
		/// Entries with enable false go to the disabled list. Entries with phase 0 or less are
		/// enabled outright. Otherwise an entry is enabled only when phase is at least the percent
		/// computed from its sid. For example, phase 30 with a computed 25 is enabled, but with a
		/// computed 40 the entry lands in neither list. A null features list throws here, and
		/// LoadFeatureFile catches it.
		/// </summary>
		private static void LoadFeatures(RemoteFeatureLoader.FeaturesFile features)
		{
			List<string> enabledList = new List<string>();
			List<string> disabledList = new List<string>();
			foreach (RemoteFeatureLoader.FeaturesFile.Feature feature in features.Features)
			{
				try
				{
					if (!feature.Enable)
					{
						disabledList.Add(feature.Name);
					}
					else if (feature.Phase <= 0)
					{
						enabledList.Add(feature.Name);
					}
					else
					{
						int phaseValue = PartnersHelper.CalculatePhasedPercent(feature.Sid ?? string.Empty);
						if (feature.Phase >= phaseValue)
						{
							enabledList.Add(feature.Name);
						}
					}
				}
				catch (Exception e)
				{
					logger.LogVerboseEx("Error reading feature '" + feature.Name + "'", e);
				}
			}
			// Clears the previous remote overrides first, so names dropped from the new file do
			// not linger.
			FeatureList.Instance.ClearOverrides(FeatureOverrideType.REMOTE);
			FeatureList.Instance.InitializeFromRemote(enabledList.ToArray(), disabledList.ToArray());
		}

		private const string kFeaturesFile = "features.json";

		private static readonly ILogger logger = LogHelper.GetLogger(false);

		private static string _lastFeaturesFile = null;

		/// <summary>
		/// Matches JSON shaped as {"features":[{"name","phase","enable","sid"}]}. A missing phase
		/// deserializes as 0, and a missing sid is replaced by an empty string before phasing.
		/// </summary>
		private class FeaturesFile
		{
			[JsonProperty("features")]
			public List<RemoteFeatureLoader.FeaturesFile.Feature> Features { get; private set; }

			public class Feature
			{
				[JsonProperty("name")]
				public string Name { get; set; }

				[JsonProperty("phase")]
				public int Phase { get; set; }

				[JsonProperty("enable")]
				public bool Enable { get; set; }

				[JsonProperty("sid")]
				public string Sid { get; set; }
			}
		}
	}
}
