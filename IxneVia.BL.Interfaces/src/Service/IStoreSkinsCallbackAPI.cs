/*
 * Tells the store once the default skin has loaded.
 */
namespace IxneVia.BL.Interfaces.Service
{
    public interface IStoreSkinsCallbackAPI
    {
        // Events

        void onDefaultSkinLoaded();
    }
}
