using System;
using System.Globalization;
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace AldeZa.Helpers
{
    public class UriToBitmapConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is string uri)
            {
                // The string must be an absolute URI that AssetLoader can open; otherwise the Uri
                // constructor or Open throws.
                using (var stream = AssetLoader.Open(new Uri(uri)))
                {
                    // Bitmap reads the stream in its constructor, so disposing the stream
                    // afterwards leaves the image usable.
                    return new Bitmap(stream);
                }
            }

            return null;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
