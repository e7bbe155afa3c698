/*
 * Checks that a folder is the expected project and still holds the required content, then copies
 * the project's assets into a temporary folder and points in-memory paths at resolved locations.
 * The folder check reads a marker file and compares its GUID line, and the content check looks for
 * every folder and file listed by ProjectCreator, showing a dialog that lists each missing path.
 * The copy and path-update methods work on the shared AppState through AssetTracker.
 * ResaveProjectFile then writes that AppState, including any rewritten paths, through
 * ProjectPersistence.
 */
using Avalonia;
using Avalonia.Markup.Xaml.MarkupExtensions;
using AldeZa.Models;
using AldeZa.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace AldeZa.Helpers
{
    public class ProjectIntegrityChecker
    {
        private readonly string projectFullPath;
        private readonly AppState appState;

        public ProjectIntegrityChecker(string projectFullPath, AppState appState)
        {
            this.projectFullPath = projectFullPath;
            this.appState = appState;
        }

        /// <summary>
        /// The marker GUID is checked first, so folder contents are only examined once the marker
        /// matches; any failure shows a dialog and returns false.
        /// </summary>
        public async Task<bool> RunIntegrityCheck(Guid expectedGuid)
        {
            if (!IsValidProjectFolder(expectedGuid))
            {
                await DialogHelper.ShowMessage("Selected folder is not a valid AldeZa project.", "Invalid Project");
                return false;
            }

            List<string> missingItems = new List<string>();

            // Both checks run before the result is tested, so one dialog lists missing folders and
            // missing files together.
            bool foldersOk = CheckCriticalFolders(missingItems);
            bool filesOk = CheckCriticalFiles(missingItems);

            if (!foldersOk || !filesOk)
            {
                await DialogHelper.ShowMessage(
                    "Project integrity check failed. Missing items:" + Environment.NewLine +
                    string.Join(Environment.NewLine, missingItems),
                    "Integrity Check Failed"
                );
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false when the marker is absent, has no GUID line, or cannot be read. The value
        /// after "GUID=" is trimmed and compared case-insensitively with expectedGuid.ToString(),
        /// which is lowercase and hyphenated, so " guid= 0A1B... " matches, but a value written in
        /// braces does not.
        /// </summary>
        public bool IsValidProjectFolder(Guid expectedGuid)
        {
            string markerFile = Path.Combine(projectFullPath, ".aldeza.project");
            if (!File.Exists(markerFile))
                return false;

            try
            {
                string[] lines = File.ReadAllLines(markerFile);
                // Only the first line whose trimmed text starts with "GUID=" (any case) is used;
                // later GUID lines are ignored.
                string guidLine = lines.FirstOrDefault(l => l.Trim().StartsWith("GUID=", StringComparison.OrdinalIgnoreCase));
                if (guidLine == null)
                    return false;

                string guidValue = guidLine.Trim().Substring("GUID=".Length).Trim();
                return string.Equals(guidValue, expectedGuid.ToString(), StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Keeps going after a miss, so every absent folder's full path is added before false is
        /// returned.
        /// </summary>
        private bool CheckCriticalFolders(List<string> missingItems)
        {
            bool allFoldersExist = true;

            foreach (var folder in ProjectCreator.FoldersToCopy)
            {
                string expectedPath = Path.Combine(projectFullPath, folder);
                if (!Directory.Exists(expectedPath))
                {
                    missingItems.Add("Folder: " + expectedPath);
                    allFoldersExist = false;
                }
            }

            return allFoldersExist;
        }

        /// <summary>
        /// Same pattern as the folder check: each missing file's full path is recorded, and the
        /// result is false if any was missing.
        /// </summary>
        private bool CheckCriticalFiles(List<string> missingItems)
        {
            bool allFilesExist = true;

            foreach (var file in ProjectCreator.FilesToCopy)
            {
                string expectedPath = Path.Combine(projectFullPath, file);
                if (!File.Exists(expectedPath))
                {
                    missingItems.Add("File: " + expectedPath);
                    allFilesExist = false;
                }
            }

            return allFilesExist;
        }

        /// <summary>
        /// Assets whose source cannot be resolved are skipped and not registered. A temp file that
        /// already exists is not copied again but is still registered, so two assets with the same
        /// FileName both end up registered to the first copy.
        /// </summary>
        public async Task CopyAndVerifyAssets()
        {
            string tempFolder = Path.Combine(projectFullPath, "_tempAssets");
            // CreateDirectory does nothing when the folder already exists, so repeated runs reuse
            // it.
            Directory.CreateDirectory(tempFolder);

            foreach (var asset in appState.AllAssets)
            {
                string? sourcePath = AssetTracker.Resolve(asset.Id, appState.ProjectInfo);
                if (string.IsNullOrEmpty(sourcePath))
                    continue;

                string tempPath = Path.Combine(tempFolder, asset.FileName);
                if (!File.Exists(tempPath))
                {
                    try
                    {
                        // The source opens read-only and still readable by others; FileMode.Create
                        // truncates any destination, and FileShare.None blocks other access while
                        // it is written.
                        using var sourceStream = File.Open(sourcePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                        using var destStream = File.Open(tempPath, FileMode.Create, FileAccess.Write, FileShare.None);
                        await sourceStream.CopyToAsync(destStream);
                    }
                    catch (Exception ex)
                    {
                        // A failed copy sets the status line and leaves no partial file, so a later
                        // run copies it again; the asset is not registered to it.
                        NotificationService.Status.Message = $"Failed to copy {asset.FileName}: {ex.Message}";
                        File.Delete(tempPath);
                        continue;
                    }
                }

                // Reached both after a fresh copy and when the temp file was already present.
                AssetTracker.Register(asset.OriginalPath, asset.ProjectPath, tempPath);
            }
        }

        /// <summary>
        /// Each texture path is replaced in place only when ResolveOrOriginal returns a non-empty
        /// string; otherwise the old path stays. A missing model state or texture list makes this a
        /// no-op.
        /// </summary>
        public void UpdateTexturePathsFromTracker()
        {
            if (appState.CurrentModelState?.AllTextures == null)
                return;

            foreach (var assigned in appState.CurrentModelState.AllTextures)
            {
                foreach (var textureItem in assigned.Textures)
                {
                    var resolved = AssetTracker.ResolveOrOriginal(textureItem.Path, appState.ProjectInfo);
                    if (!string.IsNullOrEmpty(resolved))
                        textureItem.Path = resolved;
                }
            }
        }

        public void UpdateSpotLightPaths()
        {
            if (appState.CurrentLightsConfig?.AllLights == null)
                return;

            foreach (var light in appState.CurrentLightsConfig.AllLights)
            {
                // A light is changed only if its Type is exactly "Spot Light" (case-sensitive) and
                // it is also a SpotLight instance; both tests must pass.
                if (light.Type != "Spot Light")
                    continue;

                if (light is SpotLight spotLight)
                {
                    var resolved = AssetTracker.ResolveOrOriginal(spotLight.SpotImgPath.Path, appState.ProjectInfo);
                    if (!string.IsNullOrEmpty(resolved))
                        spotLight.SpotImgPath.Path = resolved;
                }
            }
        }

        /// <summary>
        /// Writes the whole AppState to fPath, so path changes made by the update methods are saved
        /// only if they run first.
        /// </summary>
        public void ResaveProjectFile(string fPath)
        {
            ProjectPersistence.SaveProject(appState, fPath);
        }
    }

}
