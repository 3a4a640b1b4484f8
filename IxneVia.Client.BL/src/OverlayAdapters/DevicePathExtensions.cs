using IxneVia.Client.CommonUtils.Utils;

namespace IxneVia.Client.BL.OverlayAdapters
{
    /// <summary>Device paths ("\Device\HarddiskVolume2\x") of the overlay's process list.</summary>
    internal static class DevicePathExtensions
    {
        /// <summary>The drive path of a device path; the path itself when no drive holds it.</summary>
        public static string FromDevicePathSafe(this string i_DevicePath)
        {
            try
            {
                return FileUtils.FromDevicePath(i_DevicePath);
            }
            catch (System.Exception)
            {
                return i_DevicePath;
            }
        }
    }
}
