/*
 * Maps a Scope value to the visibility chosen for it through the converter's Day, Week, Month and
 * Custom properties, for one-way binding.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using BRADEVAN;

namespace GARLALIX
{
    [ValueConversion(typeof(Scope), typeof(Visibility))]
    class ScopeToVisibilityConverter : IValueConverter
    {
        public Visibility Day { get; set; }
        public Visibility Week { get; set; }
        public Visibility Month { get; set; }
        public Visibility Custom { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Schedule shares the Day setting; the value must be a Scope, since unboxing null or
            // another type throws.
            if ((Scope)value == Scope.Day || (Scope)value == Scope.Schedule)
            {
                return Day;
            }

            if ((Scope)value == Scope.Week)
            {
                return Week;
            }

            if ((Scope)value == Scope.Month)
            {
                return Month;
            }

            if ((Scope)value == Scope.Custom)
            {
                return Custom;
            }

            // Any other Scope yields null rather than a Visibility.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
