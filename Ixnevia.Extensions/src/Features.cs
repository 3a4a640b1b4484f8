using IxneVia.Client.CommonUtils.Features;

namespace Ixnevia.Extensions
{
    /// <summary>
    /// App switches (content checks, flags passed to app pages); only extension-validation is
    /// constructed with a second argument of true, the others use the Feature default.
    /// </summary>
    public sealed class Features
    {
        public static readonly Feature kExtensionValidation = new Feature("extension-validation", true);
        public static readonly Feature kGepExtensionValidation = new Feature("gep-validation");
        public static readonly Feature kTrackExtensionValidation = new Feature("track-extension-validation");
        public static readonly Feature kForceExtensionValidationReportOnly = new Feature("force-validation-report-only");
        public static readonly Feature kReadOPKFromMemory = new Feature("read-opk-from-memory");
        // Passed to an app page in its feature flags.
        public static readonly Feature kSelfUninstallOnly = new Feature("self-uninstall-only");
        public static readonly Feature kSimulateCrashApi = new Feature("simulate-crash-api");
    }
}
