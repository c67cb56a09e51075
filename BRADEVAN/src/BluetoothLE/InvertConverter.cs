/*
 * Binding converter that negates a boolean both ways, so ConvertBack undoes Convert; a null or
 * non-bool value makes the cast throw.
 */
using System;
using Windows.UI.Xaml.Data;

namespace BRADEVAN.BluetoothLE
{
    public class InvertConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return !(bool)value;
        }
    }
}
