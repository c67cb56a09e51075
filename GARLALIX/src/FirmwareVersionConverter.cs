/*
 * Formats a handheld unit's four version numbers as a dotted firmware string for one-way display,
 * giving "n/a" when no unit is bound.
 */
using System;
using System.Windows.Data;
using BRADEVAN;

namespace GARLALIX
{
    [ValueConversion(typeof(HandheldUnit), typeof(string))]
    class FirmwareVersionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            HandheldUnit actHandheldObj = (HandheldUnit)value;

            if (value != null)
            {
                if (actHandheldObj.VersionMajor == 0)
                {
                    // Local applications
                    if (actHandheldObj.VersionMinor < 40)
                        return "3." + actHandheldObj.VersionMinor + "." + actHandheldObj.VersionBuild + "." + actHandheldObj.VersionRevision;
                    else
                        return "4." + (actHandheldObj.VersionMinor - 40) + "." + actHandheldObj.VersionBuild + "." + actHandheldObj.VersionRevision;
                }
                else
                {
                    // Store applications
                    return actHandheldObj.VersionMajor + "." + actHandheldObj.VersionMinor + "." + actHandheldObj.VersionBuild + "." + actHandheldObj.VersionRevision;
                }
            }
            else
            {
                return "n/a";
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Display only; binding back throws.
            throw new NotSupportedException();
        }
    }
}
