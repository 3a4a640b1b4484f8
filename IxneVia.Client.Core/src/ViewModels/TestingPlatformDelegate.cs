/*
 * Delegate that receives a BOCDictionary of testing platform parameters.
 */
using IxneVia.BL.Interfaces.DataStructures;

namespace IxneVia.Client.Core.ViewModels
{
    public delegate void TestingPlatformDelegate(BOCDictionary<TestinPlatformParameter> i_Paramaters);
}
