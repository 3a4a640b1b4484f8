/*
 * Asks the Windows service named IxneviaUpdater to update firewall rules for one executable path.
 * Run first waits up to two seconds for a running process of that name to exit, then starts the
 * service with the /UpdateFWRules argument followed by the path.
 */
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;

namespace IxneVia.Client.Core.RunAsAdmin
{
    public class AddPathForFW
    {
        public AddPathForFW()
        {

        }

        public bool Run(string processPath)
        {
            WaitForRunningUpdaterToFinish();
            // Start the updater service
            using (var serviceController = new ServiceController("IxneviaUpdater"))
            {
                serviceController.Start(new string[] { "/UpdateFWRules", processPath });
            }

            // True is returned whenever Start did not throw, because a failed start surfaces as an
            // exception rather than as false.
            return true;
        }

        private void WaitForRunningUpdaterToFinish()
        {
            try
            {
                using (var process = Process.GetProcessesByName("IxneviaUpdater").FirstOrDefault())
                {
                    // Only the first matching process is waited on. When none exists, the
                    // null-conditional skips the wait, and any error while listing or waiting is
                    // swallowed so Run still goes on.
                    process?.WaitForExit(2000);
                }
            }
            catch { }
        }
    }
}
