/*
 * Applies per-extension manifest overrides to extension data. If the settings lookup finds
 * overrides, each of three boolean flags takes the override value when one is set and otherwise
 * keeps its current value. The results are assigned back onto extData, which is then returned.
 */
using IxneVia.Client.BL.Managers.Settings.Extensions;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.BL.ODKv2.Managers.DataManager
{
    class ExtensionDataOverwrites
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        public static ODKAdapters.ExtensionData OverrideExtensionData(ODKAdapters.ExtensionData extData)
        {
            // When no overrides are found for this extension, the data is returned untouched.
            if (!ExtensionSettings.GetManifestOverrides(extData, out ManifestOverwriteSettings singularExtensionData))
            {
                return extData;
            }

            extData.DisableDockbutton = Overwrite(singularExtensionData.DisableDockbutton, extData.DisableDockbutton);
            extData.HideFromStore = Overwrite(singularExtensionData.HideFromStore, extData.HideFromStore);
            extData.AddToTrayMenu = Overwrite(singularExtensionData.AddToTrayMenu, extData.AddToTrayMenu);

            return extData;
        }

        /// <summary>
        /// A null override keeps the existing flag. For example, a null value with defaultValue
        /// true gives true, while false with defaultValue true gives false.
        /// </summary>
        private static bool Overwrite(bool? value, bool defaultValue)
        {
            if (value.HasValue)
            {
                return value.Value;
            }

            return defaultValue;
        }
    }
}
