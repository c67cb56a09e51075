using System;
using System.Collections.Generic;
using Telerik.Windows.Data;

namespace BRADEVAN
{
    /// <summary>Saved state of one grid column filter (distinct values and up to two field filters).</summary>
    [Serializable]
    public class FilterSetting
    {
        public string ColumnUniqueName { get; set; }
        public List<object> SelectedDistinctValues { get; set; } = new List<object>();
        public FilterDescriptorProxy Filter1 { get; set; }
        public FilterCompositionLogicalOperator FieldFilterLogicalOperator { get; set; }
        public FilterDescriptorProxy Filter2 { get; set; }
    }
}
