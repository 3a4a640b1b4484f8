/*
 * Holds string keys for the CEF renderer code: command-line switch names and the names of
 * extra-info entries. Both classes carry only constants.
 */
namespace Ixnevia.CefRenderer
{
    /// <summary>
    /// kOwApi is the only entry here written with its leading dashes and a trailing '='.
    /// </summary>
    public sealed class Switches
    {
        public const string kInjectInternalApi = "ow-allow-internal";
        public const string kOwApi = "--owapi=";
        public const string kDynamicApiJson = "ow-dynamic";
        public const string kPermissions = "ow-permissions";
        public const string kUID = "uid";
        public const string kToken = "owtk";
    }

    /// <summary>
    /// These are keys for extra-info values. kUID has the same "uid" text as Switches.kUID.
    /// </summary>
    public sealed class ExtraInfoFlags
    {
        public const string kPermissions = "permissions";
        public const string kUID = "uid";
        public const string kAllowInternalAPI = "internal-api";
        public const string kWindowName = "window-name";
        public const string kIsMainWindow = "is-main-window";
        public const string kIxneviaRuntimeDirectory = "ow-runtime-dir";
        public const string kIxneviaRuntimeDirectoryWithVersion = "ow-runtime-dir-with-version";
        public const string kObsRuntimeDirectory = "obs-runtime-dir";
        public const string kVideoFolder = "video-folder";
        public const string kScreenshotFolder = "screenshot-folder";
        public const string kAppDataFolder = "appdata-folder";
        public const string kEnableLocalHost = "enable-localhost";
        public const string kEnableFeatures = "ow-enable-features";
    }
}
