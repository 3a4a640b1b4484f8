/*
 * NotSet is 0, so an unassigned value selects neither browser choice.
 */
namespace IxneVia.BL.Interfaces.Enums
{
    public enum eOpenLinksInBrowser
    {
        NotSet    = 0,
        Ixnevia  = 1,
        User      = 2
    }


}
