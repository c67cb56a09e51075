/*
 * Holds one column sort: the column's unique name and direction.
 */
using System;

namespace BRADEVAN
{
    [Serializable]
    public class SortSetting
    {
        public string ColumnUniqueName { get; set; }
        public bool Ascending { get; set; }
    }
}
