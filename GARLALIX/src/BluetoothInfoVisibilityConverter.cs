/*
 * Turns a string key into Visible or Collapsed by checking whether the shared Repository's current
 * BluetoothErrorState matches the error constant paired with that key, so each Bluetooth help
 * panel shows only for its own error. The bound value only selects which constant to compare. The
 * state itself is read from Repository.Instance each time Convert runs, so a panel changes only
 * when its binding is evaluated again.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using BRADEVAN;

namespace GARLALIX
{
    [ValueConversion(typeof(string), typeof(Visibility))]
    public class BluetoothInfoVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var sr = value as string;
            // Null or non-string values hide the element.
            if (sr == null) return Visibility.Collapsed;

            // Each case compares the state against one Repository constant; for example "NoRadio"
            // yields Visible only while BluetoothErrorState equals NO_BT_RADIO, and otherwise
            // breaks out to Collapsed.
            switch (sr)
            {
                case "OS":
                    if (Repository.Instance.BluetoothErrorState == Repository.Instance.OLD_WINDOWS_VERSION) return Visibility.Visible;
                    break;
                case "NoRadio":
                    if (Repository.Instance.BluetoothErrorState == Repository.Instance.NO_BT_RADIO) return Visibility.Visible;
                    break;
                case "BLE":
                    if (Repository.Instance.BluetoothErrorState == Repository.Instance.OLD_BT_VERSION) return Visibility.Visible;
                    break;
                case "Disabled":
                    if (Repository.Instance.BluetoothErrorState == Repository.Instance.BT_RADIO_DISABLED) return Visibility.Visible;
                    break;
                case "Off":
                    if (Repository.Instance.BluetoothErrorState == Repository.Instance.BT_RADIO_OFF) return Visibility.Visible;
                    break;
                case "Service":
                    if (Repository.Instance.BluetoothErrorState == Repository.Instance.NO_BT_SERVICE) return Visibility.Visible;
                    break;
                case "Conflict":
                    if (Repository.Instance.BluetoothErrorState == Repository.Instance.POSSIBLE_BT_CONFLICT) return Visibility.Visible;
                    break;
                case "Issue":
                    if (Repository.Instance.BluetoothErrorState == Repository.Instance.POSSIBLE_BT_ISSUE) return Visibility.Visible;
                    break;
                case "Win_Settings":
                    if (Repository.Instance.BluetoothErrorState == Repository.Instance.PAIRED_IN_WINDOWS_SETTINGS) return Visibility.Visible;
                    break;
            }
            // Reached for unknown keys and for known keys whose error is not the current one.
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
