/*
 * Value converters that pull fields out of a 19-digit event number for one-way display binding.
 * Each one zero-pads the number to 19 digits and parses a fixed slice of it, and neither converter
 * can convert back.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace GARLALIX
{
    [ValueConversion(typeof(long), typeof(byte))]
    public class EventToSeqNumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The last two digits are the sequence; for example, 1203073004684001102 gives 2.
            return byte.Parse(((long)value).ToString("d19").Substring(17, 2));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    [ValueConversion(typeof(long), typeof(short))]
    public class EventToGroupNumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Digits 13 to 16 of 1203073004684001102 are "0011", which gives 11.
            return short.Parse(((long)value).ToString("d19").Substring(13, 4));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
