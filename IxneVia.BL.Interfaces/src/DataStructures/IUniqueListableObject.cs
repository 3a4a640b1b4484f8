/*
 * Adds a settable ICollectionView to the key-bearing unique object contract.
 */
using System.ComponentModel;
namespace IxneVia.BL.Interfaces.DataStructures
{
    public interface IUniqueListableObject : IUniqueObject
    {
        ICollectionView CollectionView { get; set; }
    }
}
