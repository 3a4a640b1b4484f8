/*
 * Adds a list of bundled apps, starting empty, to the base first-run data.
 */
using System.Collections.Generic;

namespace IxneVia.Client.CommonUtils.IxneviaAPI.DTOs
{
    public class FirstRunData : FirstRun.FirstRunData
    {
        public List<BundledApp> AppsToInstall = new List<BundledApp>();
    }
}
