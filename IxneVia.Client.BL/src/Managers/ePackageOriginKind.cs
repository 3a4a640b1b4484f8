/*
 * Names where a package comes from: built in, ODK or a game shortcut.
 */
namespace IxneVia.Client.BL.Managers
{
    public enum ePackageOriginKind
    {
        BuiltIn,
        ODK,
        GameShortcut
    }
}
