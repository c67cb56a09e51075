/*
 * Shows a date and time in the formats chosen in the admin settings, joined by two spaces. The
 * settings are read from the repository on every conversion, so a changed setting applies at the
 * next binding update.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using BRADEVAN;

namespace GARLALIX
{
    [ValueConversion(typeof(DateTime), typeof(string))]
    class GlobalDateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A "-" placeholder or null shows as an empty value instead of failing the date
            // conversion.
            if (value == null || value.ToString() == "-")
                return null;

            DateTime date = System.Convert.ToDateTime(value);

            string dateFormat = Repository.Instance.AdminSettings.DateFormat;
            string timeFormat = Repository.Instance.AdminSettings.TimeFormat;
            // An unknown date setting leaves this empty, so the text starts with the two spaces;
            // if both settings are unknown, the empty pattern gives the current culture's general
            // date and time.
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

            // For example, Medium with 24Short gives "M/d/yyyy  HH:mm".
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

            // Formats with the current culture, not the culture argument.
            return date.ToString(format);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
