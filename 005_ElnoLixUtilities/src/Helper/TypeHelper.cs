using System;
using System.ComponentModel;

namespace ElnoLix.Utilities.Helper
{
    public static class TypeHelper
    {
        /// <summary>
        /// The Description text of an enum value, or its name where it has none.
        /// </summary>
        public static string ToDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attributes = field == null ? new object[0] : field.GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes.Length > 0 ? ((DescriptionAttribute)attributes[0]).Description : value.ToString();
        }
    }
}
