/*
 * Pairs an extension id and a command id with an optional callback. Execute hands the sender, the
 * request, the parameters and the reply callback to that callback, and subclasses override Execute
 * to do their own work.
 */
using System;
using Newtonsoft.Json.Linq;
using Ixnevia.RemoteController.Interfaces;

namespace IxneVia.Client.Core.Remote.Commands
{
    public class Command
    {
        public delegate void CommandAction(IRemoteController sender, JObject command, JArray parameters, Action<bool, object> result);

        public string ExtensionId { get; private set; }
        public string Id { get; private set; }
        public string Description { get; private set; }
        /// <summary>
        /// Null when no callback was given. Execute then does nothing and never invokes the result
        /// callback, so the caller gets no reply.
        /// </summary>
        CommandAction Action { get; set; }
        public string UniqeId { get; private set; }

        public string kResultNotInstalled = "not_installed";

        public Command(string extensionId, string id, string description, CommandAction action = null)
        {
            this.ExtensionId = extensionId;
            this.Action = action;
            this.Id = id;
            this.Description = description;
            this.UniqeId = CreateUniqueId(extensionId, id);
        }

        public virtual void Execute(IRemoteController sender, JObject command, JArray parameters, Action<bool, object> result)
        {
            if (this.Action != null)
            {
                this.Action.Invoke(sender, command, parameters, result);
            }
        }

        internal static string CreateUniqueId(string extensionId, string id)
        {
            // Plain concatenation with no separator: extension "ixnevia" and id "get-extensions"
            // give "ixneviaget-extensions".
            return extensionId + id;
        }
    }
}
