/*
 * Appends a value wrapped in double quotes, doubling any inner quotes; null becomes an empty
 * quoted field.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace ElnoLix.BL.Managers
{
    internal static class ListExtensions
    {
        public static void AddValue(this List<string> list, string value)
        {
            list.Add($"\"{value?.Replace("\"", "\"\"")}\"");
        }
    }
}
