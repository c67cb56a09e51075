/*
 * Picks one of two margins depending on whether a User is present, with each side of each margin
 * set separately through the eight properties.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using BRADEVAN;

namespace GARLALIX
{
    [ValueConversion(typeof(User), typeof(Thickness))]
    public class UserToThicknessConverter : IValueConverter
    {
        public double LeftIfTrue { get; set; }
        public double RightIfTrue { get; set; }
        public double TopIfTrue { get; set; }
        public double BottomIfTrue { get; set; }

        public double LeftIfFalse { get; set; }
        public double RightIfFalse { get; set; }
        public double TopIfFalse { get; set; }
        public double BottomIfFalse { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only null counts as false; any non-null value, of any type, gives the True
            // thickness. Thickness takes left, top, right, bottom, so LeftIfTrue = 10 with the
            // rest at 0 yields 10,0,0,0.
            if(value == null)
                return new Thickness(LeftIfFalse, TopIfFalse, RightIfFalse, BottomIfFalse);
            else
                return new Thickness(LeftIfTrue, TopIfTrue, RightIfTrue, BottomIfTrue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
