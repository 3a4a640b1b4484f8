/*
 * Contract for one action that runs with the first-run data passed in.
 */
using IxneVia.Client.CommonUtils.IxneviaAPI.DTOs;

namespace IxneVia.Client.Core.Managers.FirstRun.Actions
{
    internal interface IFirstRunAction
    {
        void DoAction(FirstRunData data);
    }
}
