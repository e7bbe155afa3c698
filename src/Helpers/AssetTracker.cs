using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AldeZa.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using AldeZa.Services;

namespace AldeZa.Helpers
{
    /// <summary>
    /// Central tracker for AldeZa project assets.
    /// Assets are referenced by UUID; paths are derived from the current project.
    /// </summary>
    public class AssetTracker
    {
        /// <summary>
        /// Static, so every caller in the process shares one registry of assets, keyed by each
        /// asset's own Id.
        /// </summary>
        private static readonly Dictionary<Guid, TrackedAsset> _assets = new();

        /// <summary>Returns all registered assets.</summary>
        public static IEnumerable<TrackedAsset> GetAllAssets()
        {
            return _assets.Values;
        }

        /// <summary>Registers an asset. Call this when the user picks an image or model.</summary>
        public static void Register(string originalPath, string projectPath, string? tempPath = null)
        {
            // An asset counts as a duplicate only when both its original path and its project path
            // match, ignoring case.
            var existing = _assets.Values.FirstOrDefault(a =>
                a.OriginalPath.Equals(originalPath, StringComparison.OrdinalIgnoreCase) &&
                a.ProjectPath.Equals(projectPath, StringComparison.OrdinalIgnoreCase));

            if (existing != null)
            {
                // Re-registering a duplicate may only replace its temp path; an empty or null temp
                // path leaves the stored one as it is.
                if (!string.IsNullOrEmpty(tempPath))
                    existing.TempPath = tempPath;
                // Returns without adding an entry, so repeated picks of the same file keep the
                // first Id.
                return;
            }

            // A null temp path is stored as empty, because ResolvePath tests for empty rather than
            // null.
            var asset = new TrackedAsset(originalPath, projectPath, tempPath ?? string.Empty);
            _assets[asset.Id] = asset;
        }

        public static void AddCopyExisting(Guid id, TrackedAsset asset)
        {
            // Dictionary.Add throws if the id is already registered; the Id inside the asset is
            // not checked against the key.
            _assets.Add(id, asset);
        }

        /// <summary>
        /// Resolves an asset by UUID, relative to the given project.
        /// </summary>
        public static string Resolve(Guid assetId, Project project)
        {
            // An unknown id yields an empty string, not the raw path; use ResolveOrOriginal when a
            // fallback is wanted.
            if (!_assets.TryGetValue(assetId, out var asset))
                return string.Empty;
            return asset.ResolvePath(project);
        }

        /// <summary>
        /// Returns the absolute path for an asset ID if registered,
        /// otherwise returns the raw path as-is (for non-project assets like builtin images).
        /// </summary>
        public static string ResolveOrOriginal(Guid assetId, string myPath, Project project)
        {
            if (_assets.TryGetValue(assetId, out var asset))
            {
                var resolved = asset.ResolvePath(project);
                // A registered asset whose files can no longer be found falls back to the given
                // path instead of returning empty.
                if (!string.IsNullOrEmpty(resolved))
                    return resolved;
            }
            return myPath;
        }

        /// <summary>
        /// Resolves an asset by its original path, relative to the given project.
        /// </summary>
        public static string ResolveOrOriginal(string myPath, Project project)
        {
            // Only the first asset with this original path is used, even if it is registered under
            // several project paths.
            var asset = _assets.Values.FirstOrDefault(a =>
                    string.Equals(a.OriginalPath, myPath, StringComparison.OrdinalIgnoreCase));

            if (asset != null)
            {
                var resolved = asset.ResolvePath(project);
                if (!string.IsNullOrEmpty(resolved))
                    return resolved;
            }

            return myPath;
        }
        /// <summary>
        /// Replaces the state's list with a snapshot of the tracker; later registrations are not
        /// reflected until this runs again.
        /// </summary>
        public static void SyncAssetsToState(AppState state)
        {
            state.AllAssets.Clear();
            foreach (var asset in _assets.Values)
                state.AllAssets.Add(asset);
        }

        /// <summary>Removes an asset registration by its UUID.</summary>
        public static void Remove(Guid assetId)
        {
            _assets.Remove(assetId);
        }

        /// <summary>Removes an asset registration by file name. Use sparingly.</summary>
        public static void RemoveByName(string assetName)
        {
            // File names are not unique, so only the first case-insensitive match is removed and
            // others remain.
            var asset = _assets.Values.FirstOrDefault(a =>
                a.FileName.Equals(assetName, StringComparison.OrdinalIgnoreCase));

            if (asset != null)
                _assets.Remove(asset.Id);
        }

        /// <summary>Removes an asset registration by original path.</summary>
        public static void RemoveByPath(string originalPath)
        {
            // Removes only the first asset with this original path; others registered under
            // different project paths stay.
            var asset = _assets.Values.FirstOrDefault(a =>
                a.OriginalPath.Equals(originalPath, StringComparison.OrdinalIgnoreCase));

            if (asset != null)
                _assets.Remove(asset.Id);
        }

        public static void ClearAll() => _assets.Clear();
    }

    /// <summary>
    /// Represents a single project asset.
    /// Identified by UUID rather than file name.
    /// </summary>
    public class TrackedAsset : ObservableObject
    {
        public Guid Id { get; set; }

        public string FileName { get; set; }

        /// <summary>Absolute path to the asset at copy time (or last known location).</summary>
        public string OriginalPath { get; set; }

        /// <summary>
        /// Path relative to the project root; separators are normalized when resolving.
        /// </summary>
        public string ProjectPath { get; set; }

        /// <summary>Temp directory path for this project (may be empty if not yet set).</summary>
        public string TempPath { get; set; }

        /// <summary>
        /// Each construction creates a new Id, so two assets built from the same paths get
        /// different Ids.
        /// </summary>
        public TrackedAsset(string origPath, string projPath, string tmpPath)
        {
            Id = Guid.NewGuid();
            FileName = Path.GetFileName(origPath);
            OriginalPath = origPath;
            ProjectPath = projPath;
            TempPath = tmpPath;
        }

        /// <summary>
        /// Both separator styles become the host separator, so a stored "models\a.glb" or
        /// "models/a.glb" resolves on any OS.
        /// </summary>
        public static string NormalizePath(string path) =>
            path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);

        /// <summary>
        /// Lookup order is original path, then temp path, then the path under the project root. The
        /// first file that exists wins, and empty means none was found.
        /// </summary>
        public string ResolvePath(Project? project)
        {
            if (File.Exists(OriginalPath))
                return OriginalPath;

            if (!string.IsNullOrEmpty(TempPath) && File.Exists(TempPath))
                return TempPath;

            if (project != null && !string.IsNullOrEmpty(project.FullPath))
            {
                var normalized = NormalizePath(ProjectPath);
                // GetFullPath collapses any ".." segments. A rooted ProjectPath makes Combine
                // ignore project.FullPath.
                var absolute = Path.GetFullPath(Path.Combine(project.FullPath, normalized));
                if (File.Exists(absolute))
                    return absolute;
            }

            return string.Empty;
        }
    }
}
