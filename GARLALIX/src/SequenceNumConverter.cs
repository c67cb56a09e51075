/*
 * Joins two short values from a multi-binding into one label: the first is padded to at least
 * three digits, then a dot, then the second as is, so 7 and 3 give "007.3" and 1234 and 12 give
 * "1234.12".
 */
using System;
using System.Windows.Data;

namespace GARLALIX
{
    class SequenceNumConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            short second = (short)values[0];
            short third = (short)values[1];
            return second.ToString("000") + "." + third;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
