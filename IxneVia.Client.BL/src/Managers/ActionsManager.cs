using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace IxneVia.Client.BL.Actions
{
    /// <summary>
    /// An action the server, the store or a page asks the client to run, created by type name
    /// with its properties filled from the action's data.
    /// </summary>
    public abstract class ActionBase
    {
        /// <summary>
        /// Runs the action for the named caller; the callback, when given, receives the result.
        /// </summary>
        public abstract void Execute(string i_CallerName, Action<object> i_Callback = null);
    }
}

namespace IxneVia.Client.BL.Managers
{
    using IxneVia.Client.BL.Actions;

    /// <summary>
    /// Holds the registered action types by their type name and creates an action from a name
    /// and its data (a JSON object, or any object that serializes to one).
    /// </summary>
    public class ActionsManager : IActionsManager
    {
        private readonly Dictionary<string, Type> m_ActionTypes = new Dictionary<string, Type>();

        public void RegisterActionType(Type i_Type)
        {
            lock (m_ActionTypes)
            {
                m_ActionTypes[i_Type.Name] = i_Type;
            }
        }

        /// <summary>
        /// Returns null when no action type of that name was registered.
        /// </summary>
        public ActionBase CreateAction(string i_ActionTypeName, object i_ActionData)
        {
            Type actionType;
            lock (m_ActionTypes)
            {
                if (i_ActionTypeName == null || !m_ActionTypes.TryGetValue(i_ActionTypeName, out actionType))
                {
                    return null;
                }
            }

            if (i_ActionData == null)
            {
                return (ActionBase)Activator.CreateInstance(actionType, true);
            }

            JToken data = i_ActionData as JToken ?? JToken.FromObject(i_ActionData);
            return (ActionBase)data.ToObject(actionType);
        }
    }
}
