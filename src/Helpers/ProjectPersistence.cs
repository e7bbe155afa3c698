/*
 * Saves and loads the application state as indented JSON wrapped in Base64 text, and on save
 * writes an INI-style signature file into the project folder. Saving first syncs tracked assets
 * into the state, then serializes with embedded type names. Loading undoes the Base64 step, then
 * checks every $type property before deserializing. Names that resolve to anything other than the
 * state's own assembly, core value types, enums, strings, or arrays and generics built from these
 * are rejected with an exception.
 */
using AldeZa.Models;
using AldeZa.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace AldeZa.Helpers;

public static class ProjectPersistence
{
    /// <summary>
    /// Save and load share these settings so the type names and the color converter match in both
    /// directions; Auto writes $type only where the runtime type differs from the declared type.
    /// </summary>
    private static readonly JsonSerializerSettings Settings = new()
    {
        Formatting = Formatting.Indented,
        Converters = { new AvaloniaColorConverter() },
        // serialize concrete types
        TypeNameHandling = TypeNameHandling.Auto,
        TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple
    };

    public static void SaveProject(AppState state, string filePath)
    {
        AssetTracker.SyncAssetsToState(state);

        string json = JsonConvert.SerializeObject(state, Settings);

        var plain = Encoding.UTF8.GetBytes(json);
        // Base64 only encodes the UTF-8 bytes; LoadProject reverses exactly these two steps.
        string encBase64 = Convert.ToBase64String(plain);

        File.WriteAllText(filePath, encBase64);

        // Create signature file
        CreateProjectSignatureFile(state.ProjectInfo);
    }

    public static AppState LoadProject(string filePath)
    {
        string encBase64 = File.ReadAllText(filePath);

        var data = Convert.FromBase64String(encBase64);
        var jsonText = Encoding.UTF8.GetString(data);

        EnsureProjectTypes(jsonText);

        var state = JsonConvert.DeserializeObject<AppState>(jsonText, Settings);
        // A JSON literal null deserializes to null, which becomes a fresh default state.
        return state ?? new AppState();
    }

    private static void EnsureProjectTypes(string jsonText)
    {
        // A scalar root holds no properties to check, so it goes straight to the deserializer.
        if (JToken.Parse(jsonText) is not JContainer root) return;

        foreach (var property in root.DescendantsAndSelf().OfType<JProperty>())
        {
            if (property.Name != "$type") continue;

            string? typeName = property.Value.Type == JTokenType.String ? (string?)property.Value : null;
            // An empty, non-string or unresolvable name leaves type null and is rejected below.
            Type? type = string.IsNullOrEmpty(typeName) ? null : Type.GetType(typeName, throwOnError: false);
            if (type == null || !IsProjectType(type))
                throw new JsonSerializationException($"Type '{typeName}' is not allowed in project files.");
        }
    }

    private static bool IsProjectType(Type type)
    {
        // Arrays pass when their element type does; for example, string[] recurses to string.
        if (type.IsArray) return IsProjectType(type.GetElementType()!);

        bool ownAssembly = type.Assembly == typeof(AppState).Assembly;
        // Only two assemblies qualify; for example, List<T> of a model type passes because List
        // comes from the core assembly and its argument from the state's assembly.
        if (!ownAssembly && type.Assembly != typeof(object).Assembly) return false;

        if (type.IsGenericType) return type.GetGenericArguments().All(IsProjectType);

        // Non-generic core reference types other than string fall through to false here.
        return ownAssembly || type.IsPrimitive || type.IsEnum || type.IsValueType || type == typeof(string);
    }

    public static void CreateProjectSignatureFile(Project project)
    {
        // location: <project folder>/.aldeza.project
        string sigPath = Path.Combine(project.FullPath, ".aldeza.project");

        string[] lines =
        [
            "[AldeZaProject]",
            $"ProjectName={project.Name}",
            $"CreatedWith={project.CreatedWith}",
            $"Version={project.ApplicationVersion}",
            $"GUID={project.Id}",
            $"DateCreated={project.CreatedAt}"
        ];

        // Write failures are swallowed, so a missing or read-only folder does not fail the save.
        try
        {
            File.WriteAllLines(sigPath, lines);
        }
        catch
        {
        }
    }
}
