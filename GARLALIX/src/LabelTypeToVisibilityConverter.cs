/*
 * Chooses a Visibility for a label template type from three configurable values, so one converter
 * instance can show or hide an area that belongs to certain templates.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using BRADEVAN;

namespace GARLALIX
{
    [ValueConversion(typeof(LabelTemplateType), typeof(Visibility))]
    class LabelTypeToVisibilityConverter : IValueConverter
    {
        public Visibility Prep { get; set; }
        public Visibility PrepLarge { get; set; }
        public Visibility Combo { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((LabelTemplateType)value == LabelTemplateType.Grab_n_Go) // If this is a combo label, show the combo area.
            {
                return Combo;
            }
            else if ((LabelTemplateType)value == LabelTemplateType.Prep_Large)
            {
                // Prep_Large is matched here, before the prep branch below, so it returns
                // PrepLarge and only Prep_Compact reaches Prep.
                return PrepLarge;
            }
            else if ((LabelTemplateType)value == LabelTemplateType.Prep_Compact || (LabelTemplateType)value == LabelTemplateType.Prep_Large)
            {
                return Prep;
            }

            // Template types other than Grab_n_Go, Prep_Large and Prep_Compact are collapsed.
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
