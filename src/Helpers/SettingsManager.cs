/*
 * Keeps one shared AppSettings instance and stores it in a per-user settings.json as Base64 text
 * of UTF-8 JSON. The first access to Instance builds the path, creates its folder and loads the
 * file; a missing or damaged file gives default settings. The FTP, REST and recent-file methods
 * change Current and then call Save, which writes every setting at once. The recent-files list is
 * pruned of paths that no longer exist on load and on every RecentFiles read, and each pruning
 * also writes the file.
 */
using AldeZa.Models;
using System.Collections.ObjectModel;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace AldeZa.Helpers
{
    public sealed class SettingsManager
    {
        /// <summary>
        /// Lazy's default thread-safe mode runs the private constructor once, even when several
        /// threads reach Instance at the same time.
        /// </summary>
        private static readonly Lazy<SettingsManager> lazy =
            new Lazy<SettingsManager>(() => new SettingsManager());
        /// <summary>
        /// Used only when saving; Load deserializes with default options.
        /// </summary>
        static readonly JsonSerializerOptions Settings = new JsonSerializerOptions() { WriteIndented = true };

        public static SettingsManager Instance => lazy.Value;
        /// <summary>
        /// The first read of this property creates the manager and loads the file.
        /// </summary>
        public static AppSettings CurrentSettings => Instance.Current;

        public AppSettings Current { get; private set; } = new AppSettings();

        private readonly string settingsPath;

        private SettingsManager()
        {
            // ApplicationData folder
            settingsPath = GetSettingsPath("AldeZa");
            Load();
        }

        // --- Helpers to save/load ---
        private static string GetSettingsPath(string appName)
        {
            string folder;

            // On macOS .NET returns the home folder for MyDocuments, so the path becomes
            // ~/Library/Application Support.
            if (OperatingSystem.IsWindows())
            {
                folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }
            else if (OperatingSystem.IsMacOS())
            {
                folder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    "Library",
                    "Application Support"
                );
            }
            else
            {
                // DoNotVerify: without a Documents folder the path is not "", which would put the
                // settings in whatever folder the program was started from.
                folder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify),
                    ".config"
                );
            }

            // Ensure folder exists
            var fullPath = Path.Combine(folder, appName);
            // The folder is created during construction, even if nothing is ever saved.
            Directory.CreateDirectory(fullPath);

            return Path.Combine(fullPath, "settings.json");
        }

        public void Load()
        {
            if (!File.Exists(settingsPath))
            {
                Current = new AppSettings();
                return;
            }

            try
            {
                string base64 = File.ReadAllText(settingsPath);
                // Reverses Save: Base64 text back to UTF-8 bytes, then to the JSON string.
                string jsonString = Encoding.UTF8.GetString(Convert.FromBase64String(base64));

                // A file whose JSON is the literal null also gives defaults.
                Current = JsonSerializer.Deserialize<AppSettings>(jsonString) ?? new AppSettings();
            }
            catch (Exception e) when (e is FormatException or JsonException)
            {
                // A damaged file (not Base64, or not the settings' JSON) gives the defaults a
                // missing file gives, instead of failing every later settings access.
                Current = new AppSettings();
            }

            // Runs after both a good and a failed parse, and because CleanRecentFiles saves,
            // loading an existing file always rewrites it; a damaged file is overwritten with the
            // defaults.
            CleanRecentFiles();
        }

        public void Save()
        {

            string jsonString = JsonSerializer.Serialize(Current, Settings);
            
            string base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(jsonString));
            File.WriteAllText(settingsPath, base64);
        }

        // --- FTP stuff ---
        public MyFtpConfig GetFtpConfig()
        {
            return Current.FtpConfig;
        }

        public void SaveFtpConfig(MyFtpConfig config)
        {
            Current.FtpConfig = config;
            Save();
        }

        public void RemoveFtpConfig()
        {
            // Resets to a new default object rather than null, so GetFtpConfig never returns null
            // after removal.
            Current.FtpConfig = new MyFtpConfig();
            Save();
        }

        // --- Rest stuff ---
        public RestData GetRestData()
        {
            return Current.RestData;
        }

        public void SaveRestData(RestData data)
        {
            Current.RestData = data;
            Save();
        }

        public void RemoveRestData()
        {
            // Same reset as for FTP: a fresh default RestData is stored and saved.
            Current.RestData = new RestData();
            Save();
        }

        // --- Recent files stuff ---
        public ObservableCollection<string> RecentFiles
        {
            // Each read prunes missing files and writes the settings file.
            get
            {
                CleanRecentFiles();
                return Current.RecentFiles;
            }
        }

        /// <summary>
        /// Blank paths and exact, case-sensitive duplicates are ignored, and a duplicate is not
        /// moved. New paths go to the end, and past 15 the first entry is dropped: adding a 16th
        /// gives a count of 16, then RemoveAt(0) leaves 15.
        /// </summary>
        public void AddRecentFile(string filePath)
        {
            var recent = Current.RecentFiles;
            if (string.IsNullOrWhiteSpace(filePath))
                return;

            if (recent.Contains(filePath))
                return;

            recent.Add(filePath);

            if (recent.Count > 15)
                recent.RemoveAt(0);

            Save();
        }

        public void CleanRecentFiles()
        {
            // Walks backwards so RemoveAt does not shift the entries still to be checked.
            for (int i = Current.RecentFiles.Count - 1; i >= 0; i--)
            {
                var file = Current.RecentFiles[i];
                if (string.IsNullOrEmpty(file) || !File.Exists(file))
                    Current.RecentFiles.RemoveAt(i);
            }

            // Saves even when nothing was removed.
            Save();
        }

        /// <summary>
        /// Leaves the stored list unchanged and returns only existing files, newest last-write time
        /// first.
        /// </summary>
        public string[] GetSortedRecentFiles()
        {
            return Current.RecentFiles
                .Where(File.Exists)
                .OrderByDescending(File.GetLastWriteTime)
                .ToArray();
        }

        public void RemoveRecentFile(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                return;

            // Remove does nothing for an absent path, but Save still runs.
            Current.RecentFiles.Remove(filePath);
            Save();
        }
    }

}
