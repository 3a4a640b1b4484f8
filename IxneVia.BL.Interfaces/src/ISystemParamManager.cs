/*
 * Typed system-parameter lookups by enum key. The bool lookup with one argument resolves to the
 * nullable overload, because C# prefers a candidate that needs no default arguments. The other
 * overloads return a value of their own type, with a caller-given default.
 */
using System;
using IxneVia.Client.API;
using IxneVia.Client.BL;

namespace IxneVia.BL.Interfaces
{
    public interface ISystemParamManager
    {
        Boolean? GetSystemParam(eSystemParamTypeBool systemParam);
        Boolean GetSystemParam(eSystemParamTypeBool i_SystemParam, Boolean i_DefaultValue = false);
        Int32 GetSystemParam(eSystemParamTypeInt i_SystemParam, Int32 i_DefaultValue);
        String GetSystemParam(eSystemParamTypeString i_SystemParam, String i_DefaultValue);
    }
}
