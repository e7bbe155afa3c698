/*
 * Keeps process-wide static tables that map keys to file paths. One table holds two fixed
 * reference keys and the other holds any number of spot identifiers. SetReferenceMap writes only
 * the fixed keys, while RegisterSpotMap and UnregisterSpotMap maintain the spot table. IsFileInUse
 * scans both tables, skipping one key, to report whether a path is referenced anywhere else.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AldeZa.Helpers;

public static class EnvMapHelper
{
    /// <summary>
    /// The key set is fixed: values start null and SetReferenceMap never adds keys, so only these
    /// two entries exist.
    /// </summary>
    private static readonly Dictionary<string, string?> envMapDict = new()
{
    { "objEnv", null },
    { "sceneEnv", null }
};

    private static readonly Dictionary<string, string?> spotMaps =
    new(StringComparer.OrdinalIgnoreCase);

    public static void SetReferenceMap(string key, string path)
    {
        // Unknown keys are ignored rather than added.
        if (envMapDict.ContainsKey(key))
        {
            envMapDict[key] = path;
        }
    }

    /// <summary>
    /// Is the map referenced? Check all the references that aren't this one.
    /// </summary>
    public static bool IsFileInUse(string path, string excludeKey)
    {
        // The excluded key is matched case-sensitively here, but paths are compared ignoring case.
        bool isInEnvDict = envMapDict
            .Where(kvp => kvp.Key != excludeKey)
            .Any(kvp => string.Equals(kvp.Value, path, StringComparison.OrdinalIgnoreCase));

        if (isInEnvDict) return true;

        foreach (var kvp in spotMaps)
        {
            // Spot keys are excluded ignoring case, matching the dictionary's comparer.
            if (kvp.Key.Equals(excludeKey, StringComparison.OrdinalIgnoreCase)) continue;
            if (!string.IsNullOrEmpty(kvp.Value) && string.Equals(kvp.Value, path, StringComparison.OrdinalIgnoreCase))
                return true;
        }

        return false;
    }

    public static void RegisterSpotMap(string spotId, string path)
    {
        if (string.IsNullOrWhiteSpace(spotId)) throw new ArgumentException("spotId required", nameof(spotId));
        // A blank path clears the registration instead of being stored, so spotMaps never holds
        // empty values.
        if (string.IsNullOrWhiteSpace(path))
        {
            spotMaps.Remove(spotId);
            return;
        }

        spotMaps[spotId] = path;
    }

    public static void UnregisterSpotMap(string spotId)
    {
        if (string.IsNullOrWhiteSpace(spotId)) return;
        spotMaps.Remove(spotId);
    }

    public static string? GetSpotMap(string spotId)
    {
        if (string.IsNullOrWhiteSpace(spotId)) return null;
        return spotMaps.TryGetValue(spotId, out var p) ? p : null;
    }
}
