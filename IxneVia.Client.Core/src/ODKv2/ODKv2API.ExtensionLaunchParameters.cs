/*
 * Holds a launch parameter together with the launch event that goes with it.
 */
using IxneVia.BL.Interfaces.ODKv2.AppSettings;

namespace IxneVia.Client.Core.ODKv2
{
    class ExtensionLaunchParamters
    {
        public object Parameter { get; set; }

        public LaunchEvent LaunchEventParam { get; set; }

    }
}
