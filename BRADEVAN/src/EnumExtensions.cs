/*
 * Makes an enum value's name readable by turning each underscore into a space.
 */
using System;

namespace BRADEVAN
{
    public static class EnumExtensions
    {
        public static string ReplaceUnderscores(this Enum enumType)
        {
            return enumType.ToString().Replace('_', ' ');
        }
    }
}
