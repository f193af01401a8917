/*
 * Stand-in for the maker's InstGlobal library: reads the Description text of an enum value.
 */
using System;
using System.ComponentModel;

namespace InstGlobal
{
    public static class EnumSupport
    {
        /// <summary>
        /// Returns the value's Description, or its name when it has none.
        /// </summary>
        public static string GetEnumDescription(Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field == null ? null
                : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attribute?.Description ?? value.ToString();
        }
    }
}
