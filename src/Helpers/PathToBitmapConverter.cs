using Avalonia.Data.Converters;
using System;
using System.Globalization;
using System.IO;
using Avalonia.Media.Imaging;

namespace AldeZa.Helpers
{
    public class PathToBitmapConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Check if the incoming value is a valid string path
            if (value is string filePath && File.Exists(filePath))
            {
                // A new Bitmap is decoded on every conversion, and the file must be a decodable
                // image or the constructor throws.
                return new Bitmap(filePath);
            }

            // Return null if no image exists
            return null;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
