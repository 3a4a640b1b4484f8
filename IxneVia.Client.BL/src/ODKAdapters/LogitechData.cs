/*
 * Maps the Logitech section of a manifest: a required minimum LGS version parsed by a custom
 * version converter, an Arx app folder, and the LED devices and lighting types an app needs. The
 * two details properties are read-only views that pair each enum value with its ToString name, so
 * serialized output carries both the value and a readable label.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.BL.Interfaces.Enums.Converters;

namespace IxneVia.Client.BL.ODKAdapters
{
    public class LogitechData
    {
        /// <summary>
        /// A missing minimal_lgs_version makes deserialization throw.
        /// </summary>
        [JsonProperty("minimal_lgs_version", Required = Required.Always)]
        [JsonConverter(typeof(MyVersionJsonConverter))]
        public Version MinimalLgsVersion { get; set; }

        [JsonProperty("arx")]
        public LogitechArxData ArxData { get; set; }

        [JsonProperty("led")]
        public LogitechLedData LedData { get; set; }
    }

    public class LogitechArxData
    {
        [JsonProperty("app_folder")]
        public string AppFolder { get; set; }
    }

    public class LogitechLedData
    {
        [JsonProperty("required_devices")]
        public LogitechDevice[] RequiredDevices { get; set; }

        /// <summary>
        /// Built again on every read; a null device list gives an empty array, and a list with one
        /// device D gives one pair (D, D.ToString()).
        /// </summary>
        [JsonProperty("required_devices_details")]
        public KeyValuePair<LogitechDevice, string>[] RequiredDevicesDetails
        {
            get
            {
                List<KeyValuePair<LogitechDevice, string>> res = new List<KeyValuePair<LogitechDevice, string>>();
                if(RequiredDevices == null)
                {
                    return res.ToArray();
                }
                foreach(LogitechDevice device in RequiredDevices)
                {
                    res.Add(new KeyValuePair<LogitechDevice, string>(device, device.ToString()));
                }

                return res.ToArray();
            }
        }

        [JsonProperty("required_lighting_types")]
        public LogitechDeviceLightingType[] RequiredLightingTypes { get; set; }

        /// <summary>
        /// Same pairing as the device details, applied to the lighting types, with an empty array
        /// when there are none.
        /// </summary>
        [JsonProperty("required_lighting_details")]
        public KeyValuePair<LogitechDeviceLightingType, string>[] RequiredLightingDetails
        {
            get
            {
                List<KeyValuePair<LogitechDeviceLightingType, string>> res = new List<KeyValuePair<LogitechDeviceLightingType, string>>();
                if (RequiredLightingTypes == null)
                {
                    return res.ToArray();
                }
                foreach (LogitechDeviceLightingType lighting in RequiredLightingTypes)
                {
                    res.Add(new KeyValuePair<LogitechDeviceLightingType, string>(lighting, lighting.ToString()));
                }

                return res.ToArray();
            }
        }
    }

}
