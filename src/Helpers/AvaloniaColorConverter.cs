using Newtonsoft.Json;
using Avalonia.Media;
using System;

namespace AldeZa.Helpers
{
    public class AvaloniaColorConverter : JsonConverter<Color>
    {
        public override void WriteJson(JsonWriter writer, Color value, JsonSerializer serializer)
        {
            // Written as #AARRGGBB with alpha first. Opaque red is "#FFFF0000".
            string hex = $"#{value.A:X2}{value.R:X2}{value.G:X2}{value.B:X2}";
            writer.WriteValue(hex);
        }

        public override Color ReadJson(JsonReader reader, Type objectType, Color existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            string? s = reader.Value?.ToString();

            // A missing or blank value reads as Transparent instead of failing the whole
            // deserialize.
            if (string.IsNullOrWhiteSpace(s))
                return Colors.Transparent;

            // Color.Parse throws on text it cannot read.
            return Color.Parse(s);
        }
    }
}
