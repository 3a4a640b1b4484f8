// Stand-in for Purplizer.exe, the IM helper process (built on an IM protocol library) that the
// client's chat services drive over standard input and output: one "Action <Name> key=value ...
// State=<id>" line per request in, "Reply=\"...\" State=\"<id>\"" and "Notify<Kind> <Action> key=value
// ..." lines out (UTF-16). The IM networks themselves can't be reached here, so no account signs on:
// an empty password is refused as AuthenticationFailed, any other sign-on ends in NetworkError, and
// every other request is refused as coming from an account that is not signed on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Purplizer
{
    public static class Program
    {
        private static TextWriter s_Out;

        public static int Main(string[] args)
        {
            s_Out = new StreamWriter(Console.OpenStandardOutput(), new UnicodeEncoding(false, false)) { AutoFlush = true, NewLine = "\r\n" };
            var input = new StreamReader(Console.OpenStandardInput(), new UTF8Encoding(false));
            s_Out.WriteLine("libpurple initialized (stand-in)");

            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                try
                {
                    HandleLine(line);
                }
                catch (Exception ex)
                {
                    s_Out.WriteLine("ActionError " + ex.Message.Replace("\r", " ").Replace("\n", " "));
                }
            }
            return 0;
        }

        /// <summary>Splits "key=value key=value" on spaces; values come escaped, so they hold no bare spaces.</summary>
        internal static Dictionary<string, string> ParseParams(string text)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var token in text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var eq = token.IndexOf('=');
                if (eq > 0)
                {
                    result[token.Substring(0, eq)] = token.Substring(eq + 1);
                }
            }
            return result;
        }

        private static void Reply(string reply, string state)
        {
            s_Out.WriteLine("Reply=\"" + reply.Replace("\"", "\\\"") + "\" State=\"" + state + "\"");
        }

        private static void Notify(string kind, string action, string parameters)
        {
            s_Out.WriteLine("Notify" + kind + " " + action + " " + parameters);
        }

        private static void HandleLine(string line)
        {
            if (!line.StartsWith("Action "))
            {
                s_Out.WriteLine("ActionError unknown request: " + line);
                return;
            }

            var rest = line.Substring("Action ".Length);
            var space = rest.IndexOf(' ');
            var action = space < 0 ? rest : rest.Substring(0, space);
            var parameters = ParseParams(space < 0 ? string.Empty : rest.Substring(space + 1));
            parameters.TryGetValue("network", out var network);
            parameters.TryGetValue("user", out var user);
            parameters.TryGetValue("State", out var state);
            if (string.IsNullOrEmpty(network) || string.IsNullOrEmpty(user) || string.IsNullOrEmpty(state))
            {
                s_Out.WriteLine("ActionError " + action + ": user, network and State are required");
                return;
            }

            if (action == "AccountConnect")
            {
                Reply("Network=" + network + " Account=" + user, state);
                var reason = parameters.TryGetValue("password", out var password) && !string.IsNullOrEmpty(password)
                    ? "ReasonID=NetworkError DisconnectReason=Network\\sunreachable"
                    : "ReasonID=AuthenticationFailed DisconnectReason=Incorrect\\spassword";
                Notify("Account", "DisconnectReason", "Network=" + network + " Account=" + user + " " + reason);
                return;
            }

            s_Out.WriteLine("ActionError " + action + ": " + user + " is not signed on to " + network);
        }
    }
}
