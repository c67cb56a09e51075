// Stands in for Telerik UI for WPF (Telerik.Windows.Controls.GridViewLength).
using System;
using System.ComponentModel;
using System.Globalization;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A column width that pairs a number with a unit type, where only Pixel and Star keep the
    /// given number and the other units store 1.0. Its converter reads a trimmed string as a unit
    /// name in any case, as a star factor such as "2*" (a bare "*" gives 1), or as an
    /// invariant-culture pixel number, and writes back the text that ToString produces.
    /// </summary>
    public enum GridViewLengthUnitType
    {
        Pixel,
        Auto,
        SizeToCells,
        SizeToHeader,
        Star
    }

    [Serializable]
    [TypeConverter(typeof(GridViewLengthConverter))]
    public struct GridViewLength : IEquatable<GridViewLength>
    {
        private readonly double value;
        private readonly GridViewLengthUnitType unitType;

        public GridViewLength(double value) : this(value, GridViewLengthUnitType.Pixel)
        {
        }

        public GridViewLength(double value, GridViewLengthUnitType unitType)
        {
            this.value = unitType == GridViewLengthUnitType.Pixel || unitType == GridViewLengthUnitType.Star ? value : 1.0;
            this.unitType = unitType;
        }

        public static GridViewLength Auto
        {
            get { return new GridViewLength(1.0, GridViewLengthUnitType.Auto); }
        }

        public double Value
        {
            get { return value; }
        }

        public GridViewLengthUnitType UnitType
        {
            get { return unitType; }
        }

        public bool IsAbsolute
        {
            get { return unitType == GridViewLengthUnitType.Pixel; }
        }

        public bool IsStar
        {
            get { return unitType == GridViewLengthUnitType.Star; }
        }

        public static implicit operator GridViewLength(double value)
        {
            return new GridViewLength(value);
        }

        public static explicit operator double(GridViewLength length)
        {
            return length.value;
        }

        public static bool operator ==(GridViewLength a, GridViewLength b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(GridViewLength a, GridViewLength b)
        {
            return !a.Equals(b);
        }

        public bool Equals(GridViewLength other)
        {
            return unitType == other.unitType && value.Equals(other.value);
        }

        public override bool Equals(object obj)
        {
            return obj is GridViewLength && Equals((GridViewLength)obj);
        }

        public override int GetHashCode()
        {
            return value.GetHashCode() ^ (int)unitType;
        }

        public override string ToString()
        {
            switch (unitType)
            {
                case GridViewLengthUnitType.Pixel:
                    return value.ToString(CultureInfo.InvariantCulture);
                case GridViewLengthUnitType.Star:
                    return value == 1.0 ? "*" : value.ToString(CultureInfo.InvariantCulture) + "*";
                default:
                    return unitType.ToString();
            }
        }
    }

    public class GridViewLengthConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || sourceType == typeof(double) || sourceType == typeof(int) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is double || value is int)
            {
                return new GridViewLength(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            }
            string text = value as string;
            if (text == null)
            {
                return base.ConvertFrom(context, culture, value);
            }
            text = text.Trim();
            GridViewLengthUnitType named;
            if (Enum.TryParse(text, true, out named) && !char.IsDigit(text[0]))
            {
                return new GridViewLength(1.0, named);
            }
            if (text.EndsWith("*"))
            {
                string factor = text.Substring(0, text.Length - 1);
                return new GridViewLength(factor.Length == 0 ? 1.0 : double.Parse(factor, CultureInfo.InvariantCulture), GridViewLengthUnitType.Star);
            }
            return new GridViewLength(double.Parse(text, CultureInfo.InvariantCulture));
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is GridViewLength)
            {
                return value.ToString();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
