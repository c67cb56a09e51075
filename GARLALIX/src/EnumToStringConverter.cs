/*
 * Maps a boxed byte code to one of five configurable strings.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using BRADEVAN;

namespace GARLALIX
{
    class EnumToStringConverter : IValueConverter
    {
        public string ValueIf_0 { get; set; }
        public string ValueIf_1 { get; set; }
        public string ValueIf_2 { get; set; }
        public string ValueIf_3 { get; set; }
        public string ValueIf_4 { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // value must be a boxed byte, since unboxing it to any other type throws
            // InvalidCastException. Codes 1 to 4 pick their matching string; 0 and every other
            // value, such as 5, fall through to ValueIf_0.
            if ((byte)value == (byte)1)
                return ValueIf_1;
            if ((byte)value == (byte)2)
                return ValueIf_2;
            if ((byte)value == (byte)3)
                return ValueIf_3;
            if ((byte)value == (byte)4)
                return ValueIf_4;
            else
                return ValueIf_0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns the converter parameter when the target value is true, and otherwise leaves
            // the source unchanged through Binding.DoNothing.
            if (value.Equals(true))
                return parameter;
            else
                return Binding.DoNothing;
        }
    }
}
