// Stands in for Glimpse.Core's extension methods (Glimpse.Core.Extensions): the one 006 calls, an enum value's description.
using System;
using System.ComponentModel;

namespace Glimpse.Core.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>The value's [Description] text, or its name where it has none.</summary>
        public static string ToDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var description = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return description?.Description ?? value.ToString();
        }
    }
}
