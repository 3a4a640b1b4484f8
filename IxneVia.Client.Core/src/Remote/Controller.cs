using System;
using System.Collections.Generic;
using Ixnevia.RemoteController.Interfaces;
using IxneVia.Client.Core.Remote.Commands;
using IxneVia.Client.CommonUtils.Logging;
using Newtonsoft.Json.Linq;

namespace IxneVia.Client.Core.Remote
{
    /// <summary>
    /// The remote-control commands, by the app that answers them and their id. A command reads
    /// { "extensionId": app (the client's own commands when left out), "id": command,
    /// "parameters": [...] }.
    /// </summary>
    public class Controller
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();
        private readonly Dictionary<string, Command> m_Commands = new Dictionary<string, Command>();

        public void AddCommand(Command i_Command)
        {
            lock (m_Commands)
                m_Commands[i_Command.UniqeId] = i_Command;
        }

        public void Execute(IRemoteController i_Sender, JObject i_Command, Action<bool, object> i_Result)
        {
            string extensionId = (string)i_Command?["extensionId"] ?? IxneviaCommands.kIxneviaExtensionId;
            string id = (string)i_Command?["id"];

            Command command;
            lock (m_Commands)
                m_Commands.TryGetValue(Command.CreateUniqueId(extensionId, id), out command);

            if (command == null)
            {
                s_Logger.LogWarning("unknown remote command " + extensionId + "/" + id);
                i_Result(false, "unknown command");
                return;
            }

            command.Execute(i_Sender, i_Command, i_Command["parameters"] as JArray, i_Result);
        }
    }
}
