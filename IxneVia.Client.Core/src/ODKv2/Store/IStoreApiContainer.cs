/*
 * Contract that exposes a store API instance.
 */
using IxneVia.Client.Core.ODKv2.Store;

namespace IxneVia.Client.Core.ODKv2.Store
{
    public interface IStoreApiContainer
    {
        IxneviaStoreApi StoreAPI { get; }
    }
}
