using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace AldeZa.Helpers
{
    public class InverseBoolConverter : IValueConverter
    {
        public static readonly InverseBoolConverter Instance = new();

        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Non-bool input, including null, gives UnsetValue, so the target falls back to its
            // default instead of receiving a value.
            if (value is not bool boolValue) return Avalonia.AvaloniaProperty.UnsetValue;
            return !boolValue;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is not bool invertedValue) return Avalonia.AvaloniaProperty.UnsetValue;
            // The same negation as Convert, so the round trip restores the original bool.
            return !invertedValue;
        }
    }
}
