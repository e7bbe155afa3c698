using Avalonia.Data;
using Avalonia.Data.Converters;
using System;
using System.Globalization;
using System.Runtime.ConstrainedExecution;

namespace AldeZa.Helpers
{
    public class NumericUpDownNullProtector : IValueConverter
    {
        public object? DefaultValue { get; set; }
        /// <summary>
        /// Values are rounded to this many places in both directions, so 1.23456 shows and stores
        /// as 1.2346.
        /// </summary>
        public int DecimalPlaces { get; set; } = 4; // 0.0001 precision

        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value == null) return null;
            // Null passes through so the control can show an empty field.
            return Math.Round(System.Convert.ToDecimal(value, culture), DecimalPlaces);
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // A cleared field writes DefaultValue, else the binding parameter, else 0, instead of
            // pushing null into a non-nullable property.
            object resultValue = value ?? DefaultValue ?? parameter ?? 0;
            // Nullable targets are unwrapped, so int? and int take the same branch.
            var finalType = Nullable.GetUnderlyingType(targetType) ?? targetType;

            switch (Type.GetTypeCode(finalType))
            {
                // Int32 is not rounded; Convert.ToInt32 rounds half to even, so 2.5 becomes 2.
                case TypeCode.Int32: return System.Convert.ToInt32(resultValue, culture);
                case TypeCode.Double: return Math.Round(System.Convert.ToDouble(resultValue, culture), DecimalPlaces);
                case TypeCode.Decimal: return Math.Round(System.Convert.ToDecimal(resultValue, culture), DecimalPlaces);
                // Only int, double and decimal targets are handled; any other type throws.
                default: throw new NotSupportedException($"Numeric conversion for {targetType} not implemented");
            }
        }
    }
}
