using System;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace AldeZa.Helpers
{
    public class EqualityConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Compares string forms, so an enum value matches a parameter written as its name in
            // markup.
            return (value?.ToString()) == (parameter?.ToString());
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Only works when the toggle is SET to true
            if (value is not bool isChecked || !isChecked)
                return BindingOperations.DoNothing;

            // Unchecking returns DoNothing above, so leaving a radio option never clears the bound
            // value; only the newly checked one writes.
            return parameter?.ToString();
        }
    }
}
