/*
 * Declares ThreadsManager as an empty class with no members.
 */
namespace IxneVia.Client.BL.Managers
{
    public class ThreadsManager
    {
    }
}
