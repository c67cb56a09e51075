/*
 * Formats the time part of a bound DateTime in the style named by
 * Repository.Instance.UserSettings.TimeFormat, for one-way display.
 */
using System;
using System.Windows.Data;
using BRADEVAN;

namespace GARLALIX
{
    [ValueConversion(typeof(DateTime), typeof(String))]
    class TimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            DateTime date = (DateTime)value;
            String format = Repository.Instance.UserSettings.TimeFormat;
            String formattedTime = "";
            // A setting that matches no case leaves the result empty, and the unboxing cast above
            // throws when the value is not a DateTime.
            switch (format)
            {
                case "12Long":
                    // T and t are the current culture's long and short time patterns, so whether
                    // they show a 12-hour clock depends on that culture. The 24 cases use fixed
                    // patterns, turning the same afternoon time into 14:05:09 and 14:05.
                    formattedTime = date.ToString("T");
                    break;
                case "24Long":
                    formattedTime = date.ToString("HH:mm:ss");
                    break;
                case "12Short":
                    formattedTime = date.ToString("t");
                    break;
                case "24Short":
                    formattedTime = date.ToString("HH:mm");
                    break;
            }

            return formattedTime;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
