/*
 * Value converters for bindings that turn a DateTime, or a long event number, into text. The Admin
 * converters follow the administrator's format settings in the current culture. The Static
 * converters use fixed invariant patterns and can parse their text back. The event converter
 * reduces a number to its group.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using BRADEVAN;

namespace GARLALIX
{
    /// <summary>
    /// Formats a date in the administrator's date format, whatever the logged-in user chose.
    /// </summary>
    [ValueConversion(typeof(DateTime), typeof(String))]
    public class AdminDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed DateTime, or the cast throws.
            DateTime date = (DateTime)value;
            // No culture is passed to ToString, so month names and separators come from the
            // current culture. Medium writes month and day unpadded with a four-digit year; Short
            // pads them to two digits with a two-digit year. A format not listed yields an empty
            // string.
            switch (Repository.Instance.AdminSettings.DateFormat)
            {
                case "Long": return date.ToString("MMM d, yyyy");
                case "Medium": return date.ToString("M/d/yyyy");
                case "Short": return date.ToString("MM-dd-yy");
                case "Internatio": return date.ToString("dd/MM/yyyy");
                case "Inter": return date.ToString("dd-MM-yy");
                case "ISO": return date.ToString("yyyy-MM-dd");
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Formats a time in the administrator's time format.
    /// </summary>
    [ValueConversion(typeof(DateTime), typeof(String))]
    public class AdminTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime date = (DateTime)value;
            // T and t are the current culture's long and short time patterns; the 24 cases use
            // fixed hour-minute patterns. Any other setting yields an empty string.
            switch (Repository.Instance.AdminSettings.TimeFormat)
            {
                case "12Long": return date.ToString("T");
                case "24Long": return date.ToString("HH:mm:ss");
                case "12Short": return date.ToString("t");
                case "24Short": return date.ToString("HH:mm");
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Fixed ISO date for files read by other programs, independent of any view setting.
    /// </summary>
    [ValueConversion(typeof(DateTime), typeof(String))]
    public class StaticDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The invariant culture keeps the separators fixed whatever the machine's regional
            // settings.
            return ((DateTime)value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Text not exactly in this pattern makes ParseExact throw a FormatException.
            return DateTime.ParseExact((string)value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Fixed 24-hour time for files read by other programs.
    /// </summary>
    [ValueConversion(typeof(DateTime), typeof(String))]
    public class StaticTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((DateTime)value).ToString("HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DateTime.ParseExact((string)value, "HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// The event number without its two sequence digits: every event of one group shares it.
    /// </summary>
    [ValueConversion(typeof(long), typeof(long))]
    public class EventToFullGroupNumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Integer division drops the last two decimal digits: 123456 becomes 1234. The value
            // must be a boxed long; a boxed int makes the cast throw.
            return (long)value / 100;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
