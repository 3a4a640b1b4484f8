/*
 * A List that rejects duplicates on Add, where items count as equal when CompareTo returns 0. The
 * new methods hide the base ones, so the check applies only through a ListUnique reference. The
 * collection constructor goes through this Add, so duplicate input throws.
 */
using System;
using System.Collections.Generic;

namespace IxneVia.BL.Interfaces.DataStructures
{
    public class ListUnique<T> : List<T>, IListUnique<T> where T : IComparable<T>
    {
        public ListUnique(IEnumerable<T> collection)
        {
            foreach (T item in collection)
            {
                this.Add(item);
            }
        }

        public ListUnique(int capacity)
            : base(capacity)
        {
            
        }

        public ListUnique() : base()
        {

        }
 
        public new void Add(T item)
        {
            // Add runs a linear scan over all items, so filling the list costs time proportional
            // to the square of its size. For example, adding 5 to {3, 5} throws ArgumentException.
            if (Exists(itemList => itemList.CompareTo(item) == 0) == true)
            {
                throw new ArgumentException("Cannot add not unique value to collection");
            }

            base.Add(item);
        }

        public new void Remove(T item)
        {
            base.Remove(item);
        }

        public new void Clear()
        {
            base.Clear();
        }

        public new List<T> ToList()
        {
            // This returns the same instance, not a copy, so later changes made through it affect
            // this list.
            return this;
        }
    }
}
