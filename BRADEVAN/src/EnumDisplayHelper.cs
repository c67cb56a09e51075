/*
 * Pairs an enum value with a readable label, built by replacing the underscores in its name with
 * spaces.
 */
using System;

namespace BRADEVAN
{
    public class EnumDisplayHelper<T> where T : Enum
    {
        public string DisplayName { get; set; }
        public T EnumValue { get; set; }

        public EnumDisplayHelper()
        {

        }

        public EnumDisplayHelper(T enumValue)
        {
            DisplayName = enumValue.ReplaceUnderscores();
            EnumValue = enumValue;
        }
    }
}
