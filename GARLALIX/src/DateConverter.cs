/*
 * Turns a bound DateTime into display text in the date style named by
 * Repository.Instance.UserSettings.DateFormat. Convert unboxes the value and passes it to the
 * static FormatDate, which other code can also call directly. The conversion is one-way.
 */
using System;
using System.Windows.Data;
using BRADEVAN;

namespace GARLALIX
{
    [ValueConversion(typeof(DateTime), typeof(String))]
    class DateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws InvalidCastException when the bound value is not a
            // DateTime, and the culture argument is never used.
            DateTime date = (DateTime)value;
            return FormatDate(date);
        }

        public static string FormatDate(DateTime date)
        {
            // The setting is read on every call, so a changed style applies at the next
            // conversion; a value matching no case leaves the result empty.
            String format = Repository.Instance.UserSettings.DateFormat;
            String formattedDate = "";
            switch (format)
            {
                case "Long":
                    // MMM is the current culture's abbreviated month name and d has no leading
                    // zero; the "Internatio" and "Inter" cases below put the day first.
                    formattedDate = date.ToString("MMM d, yyyy");
                    break;
                case "Medium":
                    formattedDate = date.ToString("M/d/yyyy");
                    break;
                case "Short":
                    formattedDate = date.ToString("MM-dd-yy");
                    break;
                case "Internatio":
                    formattedDate = date.ToString("dd/MM/yyyy");
                    break;
                case "Inter":
                    formattedDate = date.ToString("dd-MM-yy");
                    break;
                case "ISO":
                    formattedDate = date.ToString("yyyy-MM-dd");
                    break;
            }
            return formattedDate;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
