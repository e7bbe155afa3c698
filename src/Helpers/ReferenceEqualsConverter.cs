using Avalonia.Data;
using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace AldeZa.Helpers
{
    public class ReferenceEqualsConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Uses object.Equals, so types that override Equals compare by value, not only by
            // reference.
            return Equals(value, parameter);
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // As with radio groups, only a checked toggle writes the parameter; unchecking leaves
            // the source unchanged.
            if (value is not bool b || !b)
                return BindingOperations.DoNothing;

            return parameter;
        }
    }
}
