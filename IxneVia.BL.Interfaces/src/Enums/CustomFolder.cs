/*
 * Numbering starts at 1, so the default value 0 matches no member.
 */
namespace IxneVia.BL.Interfaces.Enums
{
    public enum CustomFolder
    {
        installationFolder          = 1,
        installationFolderWithVersion,
        obsBin
    }
}
