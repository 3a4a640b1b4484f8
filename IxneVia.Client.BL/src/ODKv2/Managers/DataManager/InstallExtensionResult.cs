/*
 * Carries the outcome of an extension install, which tells whether to launch the app.
 */
namespace IxneVia.Client.BL.ODKv2.Managers.DataManager
{
    public class InstallExtensionResult
    {
        public bool launchApp { get; set; }
    }
}
