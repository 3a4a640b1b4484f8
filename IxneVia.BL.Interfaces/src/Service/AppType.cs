/*
 * App kinds; None, Extension and CustomSkin are aliases of All (0), App (1) and Skin (2).
 */
namespace IxneVia.BL.Interfaces.Service
{
    public enum AppType
    {
        All,
        App,
        Skin,
        RS = 3,
        ODK_V1 = 4,
        Desktop = 5,
        StoreApp = 6,
        None = All,
        Extension = App,
        CustomSkin = Skin
    }
}
