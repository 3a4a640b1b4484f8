/*
 * Exposes one read-only object key that identifies the implementing instance.
 */
namespace IxneVia.BL.Interfaces.DataStructures
{
    public interface IUniqueObject
    {
        object Key
        {
            get;
        }
    }
}
