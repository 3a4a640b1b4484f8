/*
 * Holds four public string fields describing one graphics adapter, with no behaviour of its own.
 */
using System.Management;

namespace IxneVia.Client.CommonUtils.SharedFramework
{
    public class GpuInfo
    {
        public string Name;
        public string Manufacturer;
        public string ChipType;
        public string DriverVersion;
    }
}
