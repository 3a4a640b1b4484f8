using System.Security.Principal;

namespace IxneVia.Client.BL.Utils
{
    /// <summary>
    /// Whether this process runs elevated: an elevated client (TeamSpeak, a game) can be driven
    /// only from an elevated process.
    /// </summary>
    public static class AdminUtil
    {
        /// <summary>
        /// True when the process token holds the administrators group as an enabled group, which
        /// under UAC is the case only for an elevated process.
        /// </summary>
        public static bool IsElevated()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }
    }
}
