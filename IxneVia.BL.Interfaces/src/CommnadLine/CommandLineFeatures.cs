/*
 * Pairs the force-oopo feature with the current process's ForceOOPO switch, which is read when
 * this class first initializes.
 */
using IxneVia.Client.CommonUtils.Features;
using IxneVia.BL.Interfaces.OWCommandLine;

namespace IxneVia.BL.Interfaces.CommnadLine
{
    public sealed class CommandLineFeatures
    {
        public static readonly Feature kForceOOPO = new Feature("force-oopo", IxneviaCommandLine.ForCurrentProcess.ForceOOPO, FeatureOverrideType.OWOverrideT1T2);
    }
}
