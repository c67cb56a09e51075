/*
 * Keeps one stored item row as plain properties; the constructor takes raw column values, casts
 * the input type and member type codes to their enums, and keeps the cook temperature bounds as
 * floats.
 */
using System;

namespace BRADEVAN
{
    /// <summary>Row of LocalItems: an item with its program, member type and zone given by name.</summary>
    public class LocalItem
    {
        public string Name { get; set; }
        public InputType InputType { get; set; }
        public string Program { get; set; }
        public MemberType ProgMemberType { get; set; }
        public string Zone { get; set; }
        public float MinCookTemp { get; set; }
        public float MaxCookTemp { get; set; }

        public LocalItem(string name, byte inputType, string program, byte progMemberType, string zone, float minCookTemp, float maxCookTemp)
        {
            Name = name;
            // A byte with no matching enum member is kept as that number, because the cast does no
            // range check.
            InputType = (InputType)inputType;
            Program = program;
            ProgMemberType = (MemberType)progMemberType;
            Zone = zone;
            MinCookTemp = minCookTemp;
            MaxCookTemp = maxCookTemp;
        }
    }
}
