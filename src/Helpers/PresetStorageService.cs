/*
 * Persists named theme presets as one indented JSON dictionary in the user's application data
 * folder. Save rewrites the whole file each time. Load returns an empty dictionary when the file
 * is missing or holds JSON null. Delete changes the caller's dictionary and then saves it, so
 * memory and disk stay in step.
 */
using AldeZa.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace AldeZa.Helpers;

public static class PresetStorageService
{
    static readonly string AppDataPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "AldeZa",
        "ThemePresets"
    );

    static readonly string PresetsFile = Path.Combine(AppDataPath, "presets.json");

    // Segédobjektum az Avalonia Color-hoz :)
    static readonly JsonSerializerSettings Settings = new()
    {
        Formatting = Formatting.Indented,
        Converters = { new AvaloniaColorConverter() }
    };


    public static void Save(Dictionary<string, ThemePreset> presets)
    {
        // The folder is created on first save, so Load never needs it.
        Directory.CreateDirectory(AppDataPath);
        string json = JsonConvert.SerializeObject(presets, Settings);
        File.WriteAllText(PresetsFile, json);
    }

    public static Dictionary<string, ThemePreset> Load()
    {
        // A missing file yields an empty dictionary, not an error.
        if (!File.Exists(PresetsFile))
            return new Dictionary<string, ThemePreset>();

        var json = File.ReadAllText(PresetsFile);
        // Malformed JSON is not caught here, so the deserializer's exception reaches the caller.
        return JsonConvert.DeserializeObject<Dictionary<string, ThemePreset>>(json, Settings)
               ?? new Dictionary<string, ThemePreset>();
    }

    public static void Delete(Dictionary<string, ThemePreset> presets, string name)
    {
        // Removing an absent name changes nothing, but the file is still rewritten.
        presets.Remove(name);
        Save(presets);
    }
}
