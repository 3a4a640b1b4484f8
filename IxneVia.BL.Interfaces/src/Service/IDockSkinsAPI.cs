/*
 * Asks the client to apply the default skin, answered by callbackId.
 */
namespace IxneVia.BL.Interfaces.Service
{
    public interface IDockSkinsAPI
    {
        void setDefaultSkin(long callbackId);
    }
}
