/*
 * Shows a List<string> as one comma-separated line and parses such a line back into a list, so the
 * list can be edited as text through a binding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Data;

namespace GARLALIX
{
    [ValueConversion(typeof(List<string>), typeof(string))]
    class StringCollectionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            List<string> cols = (List<string>)value;
            StringBuilder builder = new StringBuilder();
            // Every item gets a trailing ", " and the last one is cut off afterwards, so ["a",
            // "b"] builds "a, b, " and returns "a, b"; an empty list stays empty because the
            // length check fails.
            foreach (var col in cols)
            {
                builder.Append(col + ", ");
            }
            if (builder.Length >= 2)
                builder.Remove(builder.Length - 2, 2);
            return builder.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Splits on commas and trims the space around each item; empty pieces are dropped.
            return value.ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
        }
    }
}
