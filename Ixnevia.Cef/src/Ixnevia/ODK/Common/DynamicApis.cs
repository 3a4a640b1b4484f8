using System;
using System.Reflection;
using IxneVia.BL.Interfaces.ODKv2;

namespace Ixnevia.ODK.Common.Attributes
{
    /// <summary>
    /// Marks an API that the renderer adds to an app's page only when the browser sends its init
    /// data; Namespace is where the page finds it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DynamicApi : Attribute
    {
        public DynamicApi(string i_Namespace)
        {
            Namespace = i_Namespace;
        }

        public string Namespace { get; }

        public static string GetApiNamespaceFromDynamicApi(Type i_Api)
        {
            return i_Api.GetCustomAttribute<DynamicApi>()?.Namespace;
        }
    }
}

namespace Ixnevia.ODK.Common
{
    /// <summary>The peripheral maker's phone dashboard API, for apps with its permission.</summary>
    [Attributes.DynamicApi("ixnevia.logitech.arx")]
    public class Arx
    {
        public class ArxInitData
        {
            /// <summary>The app's folder of dashboard files.</summary>
            public string AppFolder { get; set; }
            public string AppIcon { get; set; }
        }
    }

    /// <summary>The peripheral maker's device lighting API, for apps with its permission.</summary>
    [Attributes.DynamicApi("ixnevia.logitech.led")]
    public class Led
    {
        public class LedInitData
        {
            public LogitechDeviceLightingType[] LightingTypes { get; set; }
        }
    }
}
