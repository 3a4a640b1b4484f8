/*
 * Holds two strings: a pipe name and a connection-initialized marker.
 */
namespace IxneVia.BL.Interfaces.Service
{
    public static class Consts
    {
        public static string k_IxneviaPipeName = "IXNEVIA_DOCK_STORE_PIPE";
        public static string k_StoreConnected = "Dock_Store_Connection_Initialized";
    }
}
