using System;
using System.ComponentModel;

namespace IxneVia.Client.CommonUtils.ClassExtensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The text of the value's Description attribute (or of an attribute derived from it), or
        /// the value's name when it has none.
        /// </summary>
        public static string GetDescription(this Enum i_Value)
        {
            var name = i_Value.ToString();
            var field = i_Value.GetType().GetField(name);
            var attribute = field == null ? null
                : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attribute?.Description ?? name;
        }
    }
}
