/*
 * Describes one extra object: a required assembly file, a class name and a native window handle
 * read from JSON.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace IxneVia.Client.BL.ODKAdapters
{
    public class ServiceObjectData
    {
        [JsonProperty("class")]
        [DefaultValue("Ixnevia.InjectedObject")]
        public string Type { get; set; }

        [JsonProperty("file", Required = Required.Always)]
        public string AssemblyFile { get; set; }

        [JsonProperty("hwnd")]
        public long NativeWindowHandle { get; set; }

        /// <summary>
        /// Has no JsonProperty name, so Newtonsoft binds it by property name; it starts as true.
        /// </summary>
        public bool success { get; set; } = true;
    }
}
