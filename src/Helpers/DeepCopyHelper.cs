/*
 * Deep-copies an object by serializing it to JSON and deserializing it, using Avalonia colour
 * conversion and embedded type names so derived runtime types survive the round trip.
 */
using AldeZa.Models;
using Newtonsoft.Json;

namespace AldeZa.Helpers;

public class DeepCopyHelper
{
    public static T? Clone<T>(T source)
    {
        string json = JsonConvert.SerializeObject(source, Settings);
        return JsonConvert.DeserializeObject<T>(json, Settings);
    }
    static readonly JsonSerializerSettings Settings = new()
    {
        Formatting = Formatting.Indented,
        Converters = { new AvaloniaColorConverter() },
        TypeNameHandling = TypeNameHandling.Auto,
        TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple
    };
}
