/*
 * Adds GuardEmpty, which throws a plain Exception when a list's Count is 0.
 */
using System;
using System.Collections.Generic;

namespace IxneVia.BL.Interfaces.DataStructures
{
    public static class IListExtenstions
    {
        public static void GuardEmpty<T>(this IList<T> s_This)
        {
            if (s_This.Count == 0)
            {
                throw new Exception("Collection is empty!");
            }
        }
    }
}
