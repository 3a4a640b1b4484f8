/*
 * Declares a registry that records action types and builds actions from a type name plus data.
 */
using System;
using IxneVia.Client.BL.ObjectModel;

namespace IxneVia.Client.BL.Actions
{
    public interface IActionsManager
    {
        void RegisterActionType(Type i_Type);
        ActionBase CreateAction(string i_ActionTypeName, object i_ActionData);
    }
}
