/*
 * Answers every style request from the schedule view with NonCurrentMonthStyle, whatever the item,
 * container or active view.
 */
using System.Windows;
using Telerik.Windows.Controls;

namespace GARLALIX
{
    public class SpecialSlotStyleSelector : ScheduleViewStyleSelector
    {
        private Style nonCurrentMonthStyle;

        public Style NonCurrentMonthStyle
        {
            get
            {
                return this.nonCurrentMonthStyle;
            }
            set
            {
                this.nonCurrentMonthStyle = value;
            }
        }

        /// <summary>
        /// Returns null while NonCurrentMonthStyle is unset.
        /// </summary>
        public override Style SelectStyle(object item, DependencyObject container, ViewDefinitionBase activeViewDefinition)
        {
            return this.NonCurrentMonthStyle;
        }
    }
}
