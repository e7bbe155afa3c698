/*
 * Persists named RestData profiles as one indented JSON dictionary under application data, with
 * plain serializer settings. Save overwrites the file. Load gives an empty dictionary when the
 * file is absent or holds JSON null. Delete edits the caller's dictionary before rewriting the
 * file.
 */
using AldeZa.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace AldeZa.Helpers;

public static class RestDataStorageService
{
    static readonly string AppDataPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "AldeZa",
        "RestData"
    );

    static readonly string RestDataFile = Path.Combine(AppDataPath, "restdata.json");

    static readonly JsonSerializerSettings Settings = new()
    {
        Formatting = Formatting.Indented
    };


    public static void Save(Dictionary<string, RestData> presets)
    {
        // Creating the directory first lets the first save succeed on a fresh machine.
        Directory.CreateDirectory(AppDataPath);
        string json = JsonConvert.SerializeObject(presets, Settings);
        File.WriteAllText(RestDataFile, json);
    }

    public static Dictionary<string, RestData> Load()
    {
        if (!File.Exists(RestDataFile))
            return new Dictionary<string, RestData>();

        var json = File.ReadAllText(RestDataFile);
        // Invalid JSON throws from here, because no exception is caught.
        return JsonConvert.DeserializeObject<Dictionary<string, RestData>>(json, Settings)
               ?? new Dictionary<string, RestData>();
    }

    public static void Delete(Dictionary<string, RestData> profiles, string name)
    {
        // Even when the name was absent, the file is rewritten.
        profiles.Remove(name);
        Save(profiles);
    }
}
