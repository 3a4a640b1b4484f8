// Stand-in for Purplizer.exe, the IM helper process (built on an IM protocol library) that the
// client's chat services drive over standard input and output: one "Action <Name> key=value ...
// State=<id>" line per request in, "Reply=\"...\" State=\"<id>\"" and "Notify<Kind> <Action> key=value
// ..." lines out (UTF-16). The IM networks themselves can't be reached here, so this helper is a
// small local IM relay: the accounts that sign on through it are each other's buddies on the same
// network, and messages, typing states, status lines and online states go between them. An
// account signs on with any non-empty password; an empty one is refused as AuthenticationFailed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Purplizer
{
    internal sealed class Account
    {
        public string Network;
        public string User;
        public string OnlineStatus = "Online";
        public string StatusLine = "NA";
        public readonly HashSet<string> AddedBuddies = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    }

    public static class Program
    {
        private static readonly Dictionary<string, Account> s_Accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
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

        private static string Key(string network, string user) { return network + "/" + user; }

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
            var p = ParseParams(space < 0 ? string.Empty : rest.Substring(space + 1));
            p.TryGetValue("network", out var network);
            p.TryGetValue("user", out var user);
            p.TryGetValue("State", out var state);
            if (string.IsNullOrEmpty(network) || string.IsNullOrEmpty(user) || string.IsNullOrEmpty(state))
            {
                s_Out.WriteLine("ActionError " + action + ": user, network and State are required");
                return;
            }

            s_Accounts.TryGetValue(Key(network, user), out var account);
            var baseReply = "Network=" + network + " Account=" + user;
            switch (action)
            {
                case "AccountConnect":
                    Reply(baseReply, state);
                    if (!p.TryGetValue("password", out var password) || string.IsNullOrEmpty(password))
                    {
                        Notify("Account", "DisconnectReason", "Network=" + network + " Account=" + user +
                            " ReasonID=AuthenticationFailed DisconnectReason=Incorrect\\spassword");
                        return;
                    }
                    account = new Account { Network = network, User = user };
                    s_Accounts[Key(network, user)] = account;
                    Notify("Account", "SignedOn", "Network=" + network + " Account=" + user + " DisplayName=" + user + " OnlineStatus=Online");
                    foreach (var other in BuddiesOf(account))
                    {
                        Notify("Buddy", "ChangedOnlineStatus", "Network=" + network + " Account=" + other.User + " Buddy=" + user +
                            " PreviousOnlineStatus=Offline OnlineStatus=Online");
                    }
                    return;
            }

            if (account == null)
            {
                s_Out.WriteLine("ActionError " + action + ": " + user + " is not signed on to " + network);
                return;
            }

            switch (action)
            {
                case "AccountDisconnect":
                    s_Accounts.Remove(Key(network, user));
                    Reply(baseReply, state);
                    Notify("Account", "SignedOff", "Network=" + network + " Account=" + user);
                    foreach (var other in BuddiesOf(account))
                    {
                        Notify("Buddy", "ChangedOnlineStatus", "Network=" + network + " Account=" + other.User + " Buddy=" + user +
                            " PreviousOnlineStatus=" + account.OnlineStatus + " OnlineStatus=Offline");
                    }
                    break;
                case "AccountBuddies":
                    var items = BuddiesOf(account).Select(b => "Buddy=" + b.User + " Alias=" + b.User + " OnlineStatus=" + b.OnlineStatus + " StatusLine=" + b.StatusLine)
                        .Concat(account.AddedBuddies.Where(b => !s_Accounts.ContainsKey(Key(network, b))).Select(b => "Buddy=" + b + " Alias=" + b + " OnlineStatus=Offline StatusLine=NA"));
                    Reply(baseReply + " BuddyList={" + string.Join("|", items) + "}", state);
                    break;
                case "AccountOnlineStatus":
                    var previous = account.OnlineStatus;
                    account.OnlineStatus = p.TryGetValue("OnlineStatus", out var status) ? status : previous;
                    Reply(baseReply, state);
                    foreach (var other in BuddiesOf(account))
                    {
                        Notify("Buddy", "ChangedOnlineStatus", "Network=" + network + " Account=" + other.User + " Buddy=" + user +
                            " PreviousOnlineStatus=" + previous + " OnlineStatus=" + account.OnlineStatus + " StatusLine=" + account.StatusLine);
                    }
                    break;
                case "AccountStatusLine":
                    account.StatusLine = p.TryGetValue("StatusLine", out var statusLine) && statusLine.Length > 0 ? statusLine : "NA";
                    Reply(baseReply, state);
                    foreach (var other in BuddiesOf(account))
                    {
                        Notify("Buddy", "ChangedStatusLine", "Network=" + network + " Account=" + other.User + " Buddy=" + user + " StatusLine=" + account.StatusLine);
                    }
                    break;
                case "AccountSendMessage":
                case "AccountTypingState":
                    p.TryGetValue("Buddy", out var buddy);
                    if (string.IsNullOrEmpty(buddy) || !s_Accounts.TryGetValue(Key(network, buddy), out var target))
                    {
                        s_Out.WriteLine("ActionError " + action + ": " + buddy + " is not online");
                        return;
                    }
                    Reply(baseReply + " Buddy=" + buddy, state);
                    if (action == "AccountSendMessage")
                    {
                        Notify("Account", "MessageReceived", "Network=" + network + " Account=" + target.User + " Sender=" + user + " Message=" + p["Message"]);
                    }
                    else
                    {
                        Notify("Buddy", "TypingState", "Network=" + network + " Account=" + target.User + " Buddy=" + user + " TypingState=" + p["TypingState"]);
                    }
                    break;
                case "AccountAddBuddy":
                    p.TryGetValue("Buddy", out var added);
                    account.AddedBuddies.Add(added);
                    Reply(baseReply + " Buddy=" + added, state);
                    var online = s_Accounts.TryGetValue(Key(network, added), out var addedAccount) ? addedAccount.OnlineStatus : "Offline";
                    Notify("Buddy", "Added", "Network=" + network + " Account=" + user + " Buddy=" + added + " Alias=" + added + " OnlineStatus=" + online + " Authorized=yes");
                    break;
                case "AccountDenyBuddy":
                    p.TryGetValue("Buddy", out var denied);
                    account.AddedBuddies.Remove(denied);
                    Reply(baseReply + " Buddy=" + denied, state);
                    break;
                case "BuddyAvatar":
                    Reply("Error Buddy-50 no avatar for " + p["Buddy"], state);
                    break;
                default:
                    s_Out.WriteLine("ActionError unknown action " + action);
                    break;
            }
        }

        /// <summary>The other accounts signed on to the same network through this helper.</summary>
        private static IEnumerable<Account> BuddiesOf(Account account)
        {
            return s_Accounts.Values.Where(a => a != account && string.Equals(a.Network, account.Network, StringComparison.OrdinalIgnoreCase)).ToList();
        }
    }
}
