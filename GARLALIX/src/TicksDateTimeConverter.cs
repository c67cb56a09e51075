/*
 * Shows a tick count as a local date and time, using the date and time formats from the admin
 * settings joined by two spaces, in the same way GlobalDateTimeConverter handles DateTime values.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using BRADEVAN;

namespace GARLALIX
{
    [ValueConversion(typeof(long), typeof(string))]
    class TicksDateTimeConverter : IValueConverter
    {
        /// <summary>
        /// A DateTime built from ticks has an unspecified kind, which ToLocalTime treats as UTC;
        /// null converts to zero ticks, and a count outside the DateTime range throws.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
			// Ticks are always in UTC, so convert to local.
			DateTime date = (new DateTime(System.Convert.ToInt64(value))).ToLocalTime();

            string dateFormat = Repository.Instance.AdminSettings.DateFormat;
            string timeFormat = Repository.Instance.AdminSettings.TimeFormat;
            // An unknown date setting leaves the pattern empty, so the time part starts with two
            // spaces; if both settings are unknown, the culture's general format is used.
            string format = "";

            switch (dateFormat)
            {
                case "Long":
                    format = "MMM d, yyyy";
                    break;
                case "Medium":
                    format = "M/d/yyyy";
                    break;
                case "Short":
                    format = "MM-dd-yy";
                    break;
                case "Internatio":
                    format = "dd/MM/yyyy";
                    break;
                case "Inter":
                    format = "dd-MM-yy";
                    break;
                case "ISO":
                    format = "yyyy-MM-dd";
                    break;
                default:
                    break;
            }

            // For example, ISO with 12Short yields "yyyy-MM-dd  h:mm tt".
            switch (timeFormat)
            {
                case "12Long":
                    format += "  h:mm:ss tt";
                    break;
                case "24Long":
                    format += "  HH:mm:ss";
                    break;
                case "12Short":
                    format += "  h:mm tt";
                    break;
                case "24Short":
                    format += "  HH:mm";
                    break;
                default:
                    break;
            }

            // Formatting uses the current culture, not the culture argument.
            return date.ToString(format);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
