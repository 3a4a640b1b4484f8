using System.IO;

namespace IxneVia.Client.CommonUtils
{
    public static class HelperConstants
    {
        /// <summary>The folder the client's assemblies (and its helper programs) run from.</summary>
        public static string DllDirectory => Path.GetDirectoryName(typeof(HelperConstants).Assembly.Location);
    }
}
