using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using IxneVia.Client.CommonUtils;

namespace IxneviaLauncherProxy
{
    /// <summary>
    /// The launcher an app's URL scheme starts (URLProtocolRegistration copies it per app and registers
    /// "-launchapp &lt;uid&gt; --origin=urlscheme --parameters=&lt;url&gt;"). It starts the client that the
    /// install record names with the same arguments; a running client gets them as a second instance's
    /// command line.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string client = ClientIxneviaInfo.CurrentSession.ClientPath;
            if (string.IsNullOrEmpty(client) || !File.Exists(client))
            {
                return 1;
            }

            var startInfo = new ProcessStartInfo(client, string.Join(" ", args.Select(quote)))
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(client),
            };
            using (Process.Start(startInfo))
            {
                return 0;
            }
        }

        /// <summary>
        /// Quotes an argument so the client's command line splits it back unchanged: backslashes
        /// before a quote or the closing quote are doubled, quotes escaped.
        /// </summary>
        private static string quote(string arg)
        {
            if (arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
            {
                return arg;
            }

            return "\"" + Regex.Replace(arg, "(\\\\*)(\"|$)", m => m.Groups[1].Value + m.Groups[1].Value + (m.Groups[2].Length > 0 ? "\\\"" : "")) + "\"";
        }
    }
}
