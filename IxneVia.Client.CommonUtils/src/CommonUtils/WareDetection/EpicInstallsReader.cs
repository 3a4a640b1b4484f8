using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.CommonUtils.WareDetection
{
	/// <summary>
	/// Reader for installations of the Epic Game Store's desktop client.
	/// </summary>
	public static class EpicInstallsReader
	{
		private const  int    kSupportedInstallationsVersion = 1;
		private const  string kManifestSearchPattern         = "*.item";
		private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

		/// <summary>
		/// Returns installed Epic titles from an Epic installations (<c>*.dat</c>) file.
		/// </summary>
		/// <param name="filePath">
		/// Path to Epic installations file, usually:
		/// <c>%SYSTEMDRIVE%\ProgramData\Epic\UnrealEngineLauncher\LauncherInstalled.dat</c>
		/// </param>
		/// <returns>List of installed Epic titles.</returns>
		public static List<EpicInstall> ReadInstallationsFile(string filePath)
		{
			// Keyed by installation id, so a later line with the same id replaces an earlier one
			// and each installation is returned once.
			var installationsLines = new Dictionary<string, V2InstallationsLine>();
			foreach (string line in File.ReadAllLines(filePath))
			{
				V2InstallationsLine installationsLine = ParseLine(line);
				if (installationsLine == null)
					continue;
				// `InstallationId == null` indicates that we are reading the header line,
				// so this is where its version is checked.
				if (installationsLine.InstallationId == null)
				{
					WarnOnUnknownVersion(installationsLine, filePath);
					continue;
				}
				// Entries are collected before conversion so duplicates are resolved before any
				// EpicInstall is built.
				installationsLines[installationsLine.InstallationId] = installationsLine;
			}
			var result = new List<EpicInstall>();
			foreach (V2InstallationsLine entry in installationsLines.Values)
			{
				EpicInstall install = FromInstallationsLine(entry);
				if (install != null)
					result.Add(install);
			}
			return result;
		}

		/// <summary>
		/// Returns installed Epic titles from a manifests folder, where the
		/// data is saved in \*.item files in JSON format.
		/// </summary>
		/// <param name="folderPath">
		/// Epic's manifests folder, usually:
		/// <c>%SYSTEMDRIVE%\ProgramData\Epic\EpicGamesLauncher\Data\Manifests</c>
		/// </param>
		/// <returns>List of installed Epic titles.</returns>
		public static List<EpicInstall> ReadManifestsFolder(string folderPath)
		{
			var result = new List<EpicInstall>();
			foreach (string entryPath in Directory.GetFiles(folderPath, kManifestSearchPattern))
			{
				EpicInstall install = ReadManifest(entryPath);
				if (install != null)
					result.Add(install);
			}
			return result;
		}

		private static V2InstallationsLine ParseLine(string line)
		{
			// Blank and whitespace-only lines are skipped rather than passed to the JSON parser.
			string trimmedLine = line?.Trim();
			if (string.IsNullOrEmpty(trimmedLine))
				return null;
			try
			{
				// Deserializing the literal "null" also yields null, which the caller skips like
				// an invalid line.
				return JsonConvert.DeserializeObject<V2InstallationsLine>(trimmedLine);
			}
			catch
			{
				return null; // ignore invalid lines
			}
		}

		private static void WarnOnUnknownVersion(V2InstallationsLine header, string filePath)
		{
			// Only an integer token equal to the supported version stays silent; a missing, string
			// or other-valued version logs a warning but reading continues.
			if (header.Version is { Type: JTokenType.Integer } &&
			    header.Version.Value<int>() == kSupportedInstallationsVersion)
				return;
			s_Logger.LogWarning(
				$"Unexpected Epic installations version '{header.Version}' in: " +
				$"{filePath} - reading it as version {kSupportedInstallationsVersion}");
		}

		private static EpicInstall FromInstallationsLine(V2InstallationsLine entry)
		{
			// Entries without an item id or folder cannot identify a game, so they are dropped; a
			// missing launch executable is still accepted.
			if (string.IsNullOrEmpty(entry.ItemId) || string.IsNullOrEmpty(entry.Dir))
				return null;
			return new EpicInstall {
				CatalogItemId = entry.ItemId, InstallFolder = entry.Dir,
				LaunchExecutable = entry.LaunchExecutable
			};
		}

		/// <summary>
		/// Any read or parse failure is logged and yields null, so one bad manifest never stops the
		/// folder scan.
		/// </summary>
		private static EpicInstall ReadManifest(string filePath)
		{
			try
			{
				V1Manifest manifest = JsonConvert.DeserializeObject<V1Manifest>(File.ReadAllText(filePath));
				if (manifest == null || string.IsNullOrEmpty(manifest.CatalogItemId) ||
				    string.IsNullOrEmpty(manifest.InstallLocation))
					return null;
				return new EpicInstall {
					CatalogItemId = manifest.CatalogItemId, InstallFolder = manifest.InstallLocation,
					LaunchExecutable = manifest.LaunchExecutable
				};
			}
			catch (Exception e)
			{
				s_Logger.LogWarningEx($"Failed to read Epic game manifest: {filePath}", e);
				return null;
			}
		}

		/// <summary>
		/// Property names here are PascalCase, matching the per-game manifest files.
		/// </summary>
		private class V1Manifest
		{
			[JsonProperty("CatalogItemId")]   public string CatalogItemId   { get; set; }
			[JsonProperty("InstallLocation")] public string InstallLocation { get; set; }

			[JsonProperty("LaunchExecutable")]
			public string LaunchExecutable { get; set; }
		}

		/// <summary>
		/// Property names here are camelCase, matching lines of the installations file; the header
		/// line carries version and no installation id.
		/// </summary>
		private class V2InstallationsLine
		{
			[JsonProperty("version")] public JToken Version { get; set; }

			[JsonProperty("installationId")]
			public string InstallationId { get; set; }

			[JsonProperty("itemId")] public string ItemId { get; set; }

			[JsonProperty("dir")] public string Dir { get; set; }

			[JsonProperty("launchExecutable")]
			public string LaunchExecutable { get; set; }
		}
	}

	public sealed class EpicInstall
	{
		public string CatalogItemId    { get; set; }
		public string InstallFolder    { get; set; }
		public string LaunchExecutable { get; set; }
	}
}
