/*
 * Serializable copy of one Telerik filter's operator, value and case setting, used by
 * FilterSetting.
 */
using System;
using Telerik.Windows.Data;

namespace BRADEVAN
{
    [Serializable]
    public class FilterDescriptorProxy
    {
        public FilterOperator Operator { get; set; }
        public object Value { get; set; }
        public bool IsCaseSensitive { get; set; }
    }
}
