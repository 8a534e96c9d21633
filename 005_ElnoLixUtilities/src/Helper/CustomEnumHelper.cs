/*
 * Reads the DisplayAttribute on an enum member and returns its name text, or an empty string when
 * there is none.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ElnoLix.Utilities.Helper
{
    public static class CustomEnumHelper
    {
        public static string DisplayName(this Enum value)
        {
            var type = value.GetType();
            // Enum.GetName returns null for a value with no named member, such as an undefined
            // cast integer, so that value gets the empty result.
            var name = Enum.GetName(type, value);
            if (name != null)
            {
                var field = type.GetMember(name)[0];
                var attr = field.GetCustomAttributes(typeof(DisplayAttribute), false);
                if (attr.Length > 0)
                {
                    var valueString = ((DisplayAttribute) attr[0]).Name;
                    if (((DisplayAttribute) attr[0]).ResourceType != null)
                    {
                        // When a ResourceType is set, GetName looks up Name as a resource key
                        // instead of returning it as literal text.
                        valueString = ((DisplayAttribute) attr[0]).GetName();
                    }

                    return valueString;
                }
            }

            return string.Empty;
        }
    }
}
