/*
 * Adds a ToList method to IList for elements comparable to their own type.
 */
using System;
using System.Collections.Generic;

namespace IxneVia.BL.Interfaces.DataStructures
{
    public interface IListUnique<T> : IList<T> where T : IComparable<T>
    {
        List<T> ToList();
    }
}
