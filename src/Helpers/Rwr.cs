using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using Microsoft.Win32;

namespace AldeZa.Helpers
{
    public static class Rwr
    {
        /// <summary>
        /// Failures are swallowed, and an empty id makes this a no-op, so callers cannot tell
        /// whether anything was written.
        /// </summary>
        public static void WrV(Dictionary<string, string> values)
        {
            try
            {
                string cid = SgrStrict.SgwlStrict();
                if (string.IsNullOrEmpty(cid)) return;

                if (OperatingSystem.IsWindows())
                {
                    // All values go under the ProgID subkey as string values, one value per
                    // dictionary key.
                    string subKeyPath = $@"Software\Classes\CLSID\{{{cid.ToUpperInvariant()}}}\ProgID";
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(subKeyPath))
                    {
                        foreach (var kv in values)
                            key?.SetValue(kv.Key, kv.Value ?? string.Empty, RegistryValueKind.String);
                    }
                }
                else if (OperatingSystem.IsMacOS())
                {
                    // On macOS every value lives in one keychain item, stored as Base64 of a JSON
                    // object.
                    string serviceName = $"AldeZa-{cid}";
                    string account = "AllValues";
                    // The existing item is read and merged first, so a write adds or updates keys
                    // without dropping the others.
                    string? existing = TryRunProcessCapture("security", "find-generic-password", "-a", account, "-s", serviceName, "-w");
                    Dictionary<string, string> store;
                    if (!string.IsNullOrEmpty(existing))
                    {
                        try
                        {
                            string jsonRaw = Encoding.UTF8.GetString(Convert.FromBase64String(existing.Trim()));
                            store = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(jsonRaw) ?? new Dictionary<string, string>();
                        }
                        catch { store = new Dictionary<string, string>(); }
                    }
                    else { store = new Dictionary<string, string>(); }

                    foreach (var kv in values) store[kv.Key] = kv.Value ?? string.Empty;

                    string json = System.Text.Json.JsonSerializer.Serialize(store);
                    string base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
                    // The old item is deleted before it is added again, so the add does not fail
                    // on an existing entry.
                    TryRunProcess("security", "delete-generic-password", "-a", account, "-s", serviceName);
                    TryRunProcess("security", "add-generic-password", "-a", account, "-s", serviceName, "-w", base64, "-U");
                }
                else
                {
                    string folder = GetUnixAppFolder(cid);
                    Directory.CreateDirectory(folder);
                    foreach (var kv in values)
                    {
                        // Each key becomes its own file. Keys that differ only in invalid
                        // characters map to the same file and overwrite each other.
                        string filePath = Path.Combine(folder, SanitizeFileName(kv.Key) + ".dat");
                        File.WriteAllText(filePath, kv.Value ?? string.Empty, Encoding.UTF8);
                        // Sets owner-only read and write after writing, so the file is briefly
                        // created with default permissions.
                        TrySetUnixPermissions(filePath);
                    }
                }
            }
            catch { }
        }

        public static string? RrV(string keyName)
        {
            try
            {
                string cid = SgrStrict.SgwlStrict();
                // An empty id returns empty, but other misses return null, so callers see two
                // different "not found" values.
                if (string.IsNullOrEmpty(cid)) return string.Empty;

                if (OperatingSystem.IsWindows())
                {
                    string searchPath = $@"Software\Classes\CLSID\{{{cid.ToUpperInvariant()}}}\";
                    using (RegistryKey? root = Registry.CurrentUser.OpenSubKey(searchPath))
                    {
                        if (root != null)
                        {
                            // Every subkey of the id's key is searched, not only ProgID, and the
                            // first one holding the name wins.
                            foreach (string sub in root.GetSubKeyNames())
                            {
                                using (RegistryKey? subKey = root.OpenSubKey(sub))
                                {
                                    if (subKey == null) continue;
                                    object? val = subKey.GetValue(keyName, null);
                                    if (val != null) return val.ToString();
                                }
                            }
                        }
                        return null;
                    }
                }
                else if (OperatingSystem.IsMacOS())
                {
                    string serviceName = $"AldeZa-{cid}";
                    string account = "AllValues";
                    string? existing = TryRunProcessCapture("security", "find-generic-password", "-a", account, "-s", serviceName, "-w");
                    if (string.IsNullOrEmpty(existing)) return null;
                    // Decoding or JSON errors here are caught by the outer handler and return
                    // null.
                    string jsonRaw = Encoding.UTF8.GetString(Convert.FromBase64String(existing.Trim()));
                    var dict = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(jsonRaw);
                    if (dict != null && dict.TryGetValue(keyName, out string? val)) return val;
                    return null;
                }
                else
                {
                    string filePath = Path.Combine(GetUnixAppFolder(cid), SanitizeFileName(keyName) + ".dat");
                    if (File.Exists(filePath)) return File.ReadAllText(filePath, Encoding.UTF8);
                    return null;
                }
            }
            catch { return null; }
        }

        public static List<string> RaV()
        {
            var results = new List<string>();
            try
            {
                string cid = SgrStrict.SgwlStrict();
                if (string.IsNullOrEmpty(cid)) return results;

                if (OperatingSystem.IsWindows())
                {
                    string searchPath = $@"Software\Classes\CLSID\{{{cid.ToUpperInvariant()}}}\ProgID";
                    using (RegistryKey? k = Registry.CurrentUser.OpenSubKey(searchPath))
                    {
                        if (k != null)
                            foreach (var v in k.GetValueNames())
                            {
                                object? val = k.GetValue(v);
                                if (val != null) results.Add(val.ToString()!);
                            }
                    }
                }
                else if (!OperatingSystem.IsMacOS())
                {
                    string folder = GetUnixAppFolder(cid);
                    if (Directory.Exists(folder))
                        foreach (var file in Directory.GetFiles(folder, "*.dat"))
                        {
                            // An unreadable file is skipped so the rest are still returned.
                            try { results.Add(File.ReadAllText(file, Encoding.UTF8)); } catch { }
                        }
                }
            }
            catch { }
            return results;
        }

        private static string GetUnixAppFolder(string gx)
        {
            if (OperatingSystem.IsMacOS())
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Library", "Application Support", "AldeZa", gx);
            // Falls back to a .config folder under MyDocuments when XDG_CONFIG_HOME is not set.
            string xdg = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), ".config");
            return Path.Combine(xdg, "AldeZa", gx);
        }

        private static string SanitizeFileName(string name)
        {
            foreach (char c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
            return name;
        }

        private static void TrySetUnixPermissions(string path)
        {
            try
            {
                if (!OperatingSystem.IsWindows())
                {
                    var psi = new ProcessStartInfo("chmod") { RedirectStandardOutput = true, UseShellExecute = false, CreateNoWindow = true };
                    psi.ArgumentList.Add("600");
                    psi.ArgumentList.Add(path);
                    using Process? p = Process.Start(psi);
                    p?.WaitForExit();
                }
            }
            catch { }
        }
        private static void TryRunProcess(string fileName, params string[] args)
        {
            try
            {
                var psi = new ProcessStartInfo(fileName) { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false, CreateNoWindow = true };
                foreach (var arg in args) psi.ArgumentList.Add(arg);
                using Process? p = Process.Start(psi);
                p?.WaitForExit();
            }
            catch { }
        }
        private static string? TryRunProcessCapture(string fileName, params string[] args)
        {
            try
            {
                var psi = new ProcessStartInfo(fileName) { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false, CreateNoWindow = true };
                foreach (var arg in args) psi.ArgumentList.Add(arg);
                using Process? p = Process.Start(psi);
                if (p == null) return null;
                // Stdout is read to the end before waiting, so a large output cannot fill the pipe
                // and block the exit.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
            catch { return null; }
        }
    }
}
