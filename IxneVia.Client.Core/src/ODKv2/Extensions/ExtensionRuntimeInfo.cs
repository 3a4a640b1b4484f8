/*
 * Reads an extension folder's package.json and turns it into a synthetic ExtensionData that
 * ExtensionWebappRuntime can host as a web runtime app. CreateExtensionData first checks that the
 * directory exists, then GetRuntimeInfo parses the JSON, then RuntimeInfoToData builds the data
 * record. RuntimeWebappSettings carries the main script and the package-derived UID alongside the
 * usual webapp settings. Once the runtime is running, GetResource answers requests for the
 * background page with generated HTML that loads the main script, and passes every other path to
 * the base class.
 */
using Newtonsoft.Json;
using Ixnevia.Extensions;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.Enums.Converters;
using IxneVia.BL.Interfaces.Games;
using System;
using System.Linq;
using System.IO;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.BL.ODKv2.Managers.DataManager;
using IxneVia.Client.BL;

namespace IxneVia.Client.Core.ODKv2.Extensions
{
    /// <summary>
    /// Event arguments that only pair a name with an untyped payload, both fixed at construction.
    /// </summary>
    internal class InternalWindowEventArgs : EventArgs
    {
        public InternalWindowEventArgs(string name, object args)
        {
            Name = name;
            Args = args;
        }
        public string Name { get; private set;}
        public object Args { get; private set; }
    }

    public class ExtensionRuntimeInfo
    {
        /// <summary>
        /// Required.Always makes Json.NET reject a package.json that lacks this field, and
        /// GetRuntimeInfo then returns null whether that shows up as a null result or as an
        /// exception.
        /// </summary>
        [JsonProperty("name", Required = Required.Always)]
        public string Name { get; set; }

        [JsonProperty("author", Required = Required.Always)]
        public string Author { get; set; }

        /// <summary>
        /// May be absent; RuntimeInfoToData replaces a missing description with a "{name} by
        /// {author}" string.
        /// </summary>
        [JsonProperty("description", Required = Required.Default)]
        public string Description { get; set; }

        [JsonProperty("version", Required = Required.Always)]
        [JsonConverter(typeof(MyVersionJsonConverter))]
        public Version Version { get; set; }

        [JsonProperty("main", Required = Required.Always)]
        public string Main { get; set; }

        /// <summary>
        /// Lets RuntimeInfoToData unpack all five fields with a single tuple deconstruction.
        /// </summary>
        public void Deconstruct(out string name, out string author, out string description, out Version version, out string main)
        {
            name = Name;
            author = Author;
            description = Description;
            version = Version;
            main = Main;
        }
    }

    // Similar to Extension, but for webapp embedding
    public class ExtensionWebappRuntime : ExtensionWebApp
    {
        public class RuntimeWebappSettings : WebAppSettings
        {
            [JsonIgnore]
            public string MainScript { get; set; }

            // Original extension uid, i.e. the uid specified in package.json. We need to load
            // the extension webapp inside the overlay using this UID, otherwise it won't be located
            // as other webapps
            [JsonIgnore]
            public string OrigUID { get; set; }
        }

        private const string kRuntimeBackgroundPage = "runtime_background.html";
        /// <summary>
        /// The {0} placeholder receives the main script path, so a main of "index.js" yields
        /// src='index.js'. Single quotes avoid escaping inside the verbatim string.
        /// </summary>
        private const string kBackgroundPageContent = @"
<!DOCTYPE html>
<html>
  <head>
    <script type='text/javascript' src='{0}'></script>
  </head>
</html>";

        private static readonly ILogger _logger = LogHelper.GetLogger();

        /// <summary>
        /// Null when Data is not a RuntimeWebappSettings; string.Format then writes an empty src
        /// attribute.
        /// </summary>
        private string MainScriptFile => (ExtensionData.Data as RuntimeWebappSettings)?.MainScript;

        public ExtensionWebappRuntime(ExtensionData extData, IExtensionsService service, IGamesManagerService gamesManager) :
            base(service, null, extData, false, gamesManager)
        {
            InitializeHotkeysAndEvents(extData, isNative: false, isFullWebview: false);
        }

        public override Stream GetResource(string relativePath)
        {
            // Only an exact, case-sensitive match on the page name is generated here, so
            // "Runtime_Background.html" or "./runtime_background.html" go to the base lookup.
            if (relativePath != kRuntimeBackgroundPage)
            {
                return base.GetResource(relativePath);
            }

            return RuntimeBackgroundPageStream();
        }

        /// <summary>
        /// Returns null, after an error has been logged, when the directory is missing or its
        /// package.json cannot be read; otherwise it returns a freshly built ExtensionData.
        /// </summary>
        public static ExtensionData CreateExtensionData(string extDirectory)
        {
            if (!Directory.Exists(extDirectory))
            {
                _logger.LogError("Runtime extension directory does not exist");
                return null;
            }

            var runtimeInfo = GetRuntimeInfo(extDirectory);
            if (runtimeInfo is null)
            {
                return null;
            }

            return RuntimeInfoToData(runtimeInfo, extDirectory);
        }

        private Stream RuntimeBackgroundPageStream()
        {
            // The writer is left open so the returned stream stays usable; Flush pushes the
            // buffered text into it, and resetting Position lets the reader start at the first
            // byte.
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);

            writer.Write(string.Format(kBackgroundPageContent, MainScriptFile));
            writer.Flush();
            stream.Position = 0;

            return stream;
        }

        public override void Dispose()
        {
            base.Dispose();
            // Only the base one actually do something
            _disposed = false;
        }

        /// <summary>
        /// Any exception thrown by file access or parsing is caught and logged, so callers only
        /// ever see a value or null.
        /// </summary>
        public static ExtensionRuntimeInfo GetRuntimeInfo(string extDirectory)
        {
            try
            {
                var extDir = new DirectoryInfo(extDirectory);
                // Only the top directory is searched; FirstOrDefault gives null when no
                // package.json exists there.
                var file = extDir.GetFiles("package.json", SearchOption.TopDirectoryOnly)?.FirstOrDefault();
                if (file is null || !file.Exists)
                {
                    _logger.LogError("Failed to find extension package.json file");
                    return null;
                }

                var json = File.ReadAllText(file.FullName);

                var runtimeInfo = JsonUtils.Deserialize<ExtensionRuntimeInfo>(json, i_LogError: false);

                if (runtimeInfo is null)
                {
                    _logger.LogError("Malformed or incomplete package.json file");
                    return null;
                }

                return runtimeInfo;
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to convert package.json to manifest", ex);
                return null;
            }
        }

        /// <summary>
        /// Every runtime app gets the same fixed UID and the WebRuntimeApp type. Its real identity
        /// is kept in OrigUID, which is computed from the author and the name.
        /// </summary>
        private static ExtensionData RuntimeInfoToData(ExtensionRuntimeInfo packageInfo, string extDirectory)
        {
            var (name, author, description, version, main) = packageInfo;

            // Fake an extension so webapp embedding will be able to find it and inject the events api
            return new ExtensionData()
            {

                UID = "___________ixneviaruntimeapp___________",
                InstallState = eInstallState.Installed,
                PathOnDisk = extDirectory,
                Type = ExtensionType.WebRuntimeApp,
                Metadata = new ExtensionMetadata()
                {
                    Name = name,
                    Description = description ?? $"{name} by {author}",
                    Author = author,
                    Version = version,
                    MinimumIxneviaVersion = new Version("0.190.1.0"),
                },
                BasicMetadata = new ExtensionBasicMetadata()
                {
                    Name = name,
                    Author = author,
                    Version = version
                },
                Data = new RuntimeWebappSettings()
                {
                    BackgroundPage = kRuntimeBackgroundPage,
                    // Main and orig uid are specific fields to this type of extension
                    MainScript = main,
                    OrigUID = IxneVia.Client.CommonUtils.SharedFramework.Utils.CalculatePackageId(author, name)
                }
            };
        }
    }
}
