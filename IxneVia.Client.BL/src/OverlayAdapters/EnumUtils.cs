using System;
using System.Collections.Generic;
using System.Linq;

namespace IxneVia.Client.BL.OverlayAdapters
{
    /// <summary>Flag enums as lists of the names of their set members.</summary>
    internal static class EnumUtils
    {
        /// <summary>
        /// The names of the members whose bits are all set in i_Value, in declaration order,
        /// leaving out i_Excluded.
        /// </summary>
        public static string[] ConvertToValues<T>(T i_Value, IEnumerable<T> i_Excluded = null) where T : struct, Enum
        {
            ulong value = Convert.ToUInt64(i_Value);
            var excluded = new HashSet<T>(i_Excluded ?? Enumerable.Empty<T>());
            var names = new List<string>();
            foreach (T member in Enum.GetValues(typeof(T)))
            {
                ulong bits = Convert.ToUInt64(member);
                if (excluded.Contains(member) || (value & bits) != bits)
                {
                    continue;
                }
                names.Add(member.ToString());
            }
            return names.ToArray();
        }
    }
}
