using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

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

        /// <summary>
        /// The name the value is declared under first. Where later names alias a value, ToString
        /// and StringEnumConverter may give any of them; readers outside expect the first.
        /// </summary>
        public static string GetDeclaredName(this Enum i_Value)
        {
            return i_Value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(f => f.GetValue(null).Equals(i_Value))?.Name ?? i_Value.ToString();
        }
    }
}
