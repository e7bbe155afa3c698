/*
 * Checks a remote JSON manifest for a newer build matching the current OS and CPU, and asks the
 * user whether to install it. CheckForUpdateAsync picks the manifest key. HandleUpdate reads four
 * fields for that key and compares versions. DownloadAndLaunchInstallerAsync then streams the
 * installer to the temp folder, raising DownloadProgressChanged, verifies its SHA-256 and starts
 * the platform install. When reached through CheckForUpdateAsync, any exception ends in a message
 * dialog.
 */
using Avalonia.Input;
using AldeZa.Services;
using MsBox.Avalonia.Enums;
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using static AldeZa.Helpers.DialogHelper;

namespace AldeZa.Helpers;

public static class UpdateChecker
{
    /// <summary>
    /// Arguments are percent, bytes so far and total bytes; percent is -1 when the length is
    /// unknown, and handlers run on whichever thread the download loop continues on.
    /// </summary>
    public static event Action<int, long, long>? DownloadProgressChanged;

    private static void RaiseProgress(int percent, long downloadedBytes, long totalBytes)
    {
        DownloadProgressChanged?.Invoke(percent, downloadedBytes, totalBytes);
    }

    private static readonly string versionUrl = "https://updates.example/downloads/version.json";

    public static async Task CheckForUpdateAsync()
    {
        try
        {
            using HttpResponseMessage response = await HttpClientProvider.Instance.GetAsync(versionUrl);

            string content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            // Left empty on Linux and on other CPU architectures, which routes to the unsupported
            // message.
            string osKey = string.Empty;

            if (OperatingSystem.IsWindows())
            {
                osKey = RuntimeInformation.ProcessArchitecture switch
                {
                    Architecture.X64 => "win-x64",
                    Architecture.Arm64 => "win-arm64",
                    _ => ""
                };
            }
            else if (OperatingSystem.IsMacOS())
            {
                osKey = RuntimeInformation.ProcessArchitecture switch
                {
                    Architecture.X64 => "mac-x64",
                    Architecture.Arm64 => "mac-arm64",
                    _ => ""
                };
            }

            if (!string.IsNullOrEmpty(osKey))
            {
                await HandleUpdate(content, osKey);
            }
            else
            {
                await ShowMessage("Unsupported OS for updates.", "Error");
            }
        }
        catch (Exception ex)
        {
            await ShowMessage("Download failed: " + ex.Message, "Download Error");
        }
    }

    private static async Task HandleUpdate(string json, string osKey)
    {
        // Each lookup parses the whole JSON again; a missing key or field gives an empty string.
        string latestVersion = GetJsonValue(json, osKey, "latest");
        string downloadUrl = GetJsonValue(json, osKey, "url");
        string changelog = GetJsonValue(json, osKey, "changelog");
        string expectedHash = GetJsonValue(json, osKey, "sha256");

        // Assembly versions usually carry four parts, for example 1.2.5.0.
        string currentVersion = Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "0.0.0";

        // An empty or malformed latest value makes the Version constructor throw, which lands in
        // the catch of CheckForUpdateAsync.
        if (IsNewerVersion(latestVersion, currentVersion))
        {
            var result = await ShowConfirmation($"New version {latestVersion} available!{Environment.NewLine}" +
                                                $"Changelog: {changelog}{Environment.NewLine}" +
                                                "Download and install now?", "Update Available", ButtonEnum.YesNo);

            if (result == ButtonResult.Yes)
            {
                await DownloadAndLaunchInstallerAsync(downloadUrl, expectedHash).ConfigureAwait(false);
            }
        }
        else
        {
            await ShowMessage("You're already using the latest version.", "No Updates Found");
        }
    }

    private static string GetJsonValue(string json, string osKey, string field)
    {
        using JsonDocument doc = JsonDocument.Parse(json);
        JsonElement root = doc.RootElement;

        if (root.TryGetProperty(osKey, out JsonElement osElement) &&
            osElement.TryGetProperty(field, out JsonElement value))
        {
            return value.GetString() ?? string.Empty;
        }

        return string.Empty;
    }

    public static bool IsNewerVersion(string latest, string current)
    {
        Version latestVersion = new Version(latest);
        Version currentVersion = new Version(current);
        return latestVersion > currentVersion;
    }

    public static async Task DownloadAndLaunchInstallerAsync(string url, string expectedHash)
    {
        string fileName = string.Empty;

        if (OperatingSystem.IsWindows())
        {
            fileName = RuntimeInformation.ProcessArchitecture switch
            {
                Architecture.X64 => "AldeZa.x64.msi",
                Architecture.Arm64 => "AldeZa.arm64.msi",
                _ => string.Empty
            };
        }
        else if (OperatingSystem.IsMacOS())
        {
            fileName = RuntimeInformation.ProcessArchitecture switch
            {
                Architecture.X64 => "AldeZaInstaller.x64.dmg",
                Architecture.Arm64 => "AldeZaInstaller.arm64.dmg",
                _ => string.Empty
            };
        }

        if (string.IsNullOrEmpty(fileName))
        {
            await ShowMessage("No suitable file to download. Update aborted.", "No Download");
            return;
        }

        // FileMode.Create overwrites any earlier file of the same name in the temp folder.
        string tempPath = Path.Combine(Path.GetTempPath(), fileName);

        // ResponseHeadersRead returns once headers arrive, so the body is streamed in 8 KB chunks
        // instead of being buffered whole.
        using (HttpResponseMessage response = await HttpClientProvider.Instance.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
        {
            response.EnsureSuccessStatusCode();
            // Becomes -1 when the server sends no Content-Length.
            long totalBytes = response.Content.Headers.ContentLength.GetValueOrDefault(-1);
            long downloadedBytes = 0;

            using Stream inputStream = await response.Content.ReadAsStreamAsync();
            using FileStream outputStream = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None);
            byte[] buffer = new byte[8192];
            int bytesRead;

            while ((bytesRead = await inputStream.ReadAsync(buffer.AsMemory(0, buffer.Length))) > 0)
            {
                await outputStream.WriteAsync(buffer.AsMemory(0, bytesRead));
                downloadedBytes += bytesRead;

                if (totalBytes > 0)
                {
                    // Multiplying before dividing keeps integer precision; for example, 4,096 of
                    // 8,192 bytes gives 409,600 / 8,192 = 50.
                    int percent = (int)((downloadedBytes * 100) / totalBytes);
                    DownloadProgressChanged?.Invoke(percent, downloadedBytes, totalBytes);
                }
                else
                {
                    DownloadProgressChanged?.Invoke(-1, downloadedBytes, totalBytes);
                }
            }
        }

        NotificationService.Status.Message = " | Downloaded ... Installing";
        string actualHash;
        try
        {
            actualHash = ComputeSHA256(tempPath);
        }
        catch
        {
            await ShowMessage("Could not verify installer file.", "Error");
            return;
        }

        // The comparison ignores case because ComputeSHA256 returns lowercase hex and the manifest
        // value may use either case.
        if (!string.Equals(actualHash, expectedHash, StringComparison.OrdinalIgnoreCase))
        {
            await ShowMessage("Downloaded file failed integrity check. Update aborted.", "Security Warning");
            return;
        }

        if (OperatingSystem.IsWindows())
        {
            // The runas verb requests elevation and needs UseShellExecute; /qn runs msiexec
            // silently and the REINSTALL options reinstall all features. The process then exits at
            // once without waiting for the installer.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = "msiexec.exe",
                Arguments = $"/i \"{tempPath}\" /qn REINSTALL=ALL REINSTALLMODE=vomus",
                UseShellExecute = true,
                Verb = "runas"
            });
            Environment.Exit(0);
        }
        else if (OperatingSystem.IsMacOS())
        {
            // Mounts the disk image, copies the app bundle into /Applications and detaches the
            // volume, waiting for each step before starting the next.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = "hdiutil",
                Arguments = $"attach \"{tempPath}\"",
                UseShellExecute = false
            })?.WaitForExit();

            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = "cp",
                Arguments = "-R \"/Volumes/AldeZa Installer/AldeZa.app\" /Applications/",
                UseShellExecute = false
            })?.WaitForExit();

            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = "hdiutil",
                Arguments = $"detach \"/Volumes/AldeZa Installer\"",
                UseShellExecute = false
            })?.WaitForExit();

            await ShowMessage("Update installed. Please quit and reopen AldeZa to use the new version.", "Successful");
        }
        else
        {
            await ShowMessage("Unsupported operating system for automatic install.", "Installer Error");
        }

        NotificationService.Status.Message = " | All Done ";
    }

    private static string ComputeSHA256(string filePath)
    {
        using (var sha256 = SHA256.Create())
        using (var stream = File.OpenRead(filePath))
        {
            byte[] hash = sha256.ComputeHash(stream);
            // The 32-byte digest becomes 64 lowercase hex characters.
            return Convert.ToHexString(hash).ToLowerInvariant();
        }
    }
}
