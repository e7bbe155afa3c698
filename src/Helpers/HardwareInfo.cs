/*
 * Returns a machine-specific identifier string chosen by platform: a WMI property on Windows, the
 * hardware serial from system_profiler on macOS, and /etc/machine-id elsewhere. Every path catches
 * its own exceptions and returns an empty string on failure, so callers must treat empty as
 * unknown. On macOS and on Linux/BSD, GetPS and GetMS return the same value because they share the
 * same helper.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management;   // csak Windowson kell, Unixon NEM fog hivatkozni

namespace AldeZa.Helpers;

public static class HardwareInfo
{
    // CPU – cross platform
    public static string GetPS()
    {
        if (OperatingSystem.IsWindows())
            return GetWmiProperty("Win32_Processor", "ProcessorId");

        if (OperatingSystem.IsMacOS())
            return GetMacSerial();

        return GetMachineIdUnix();
    }

    // Motherboard / Machine – cross platform
    public static string GetMS()
    {
        if (OperatingSystem.IsWindows())
            return GetWmiProperty("Win32_BaseBoard", "SerialNumber");

        if (OperatingSystem.IsMacOS())
            return GetMacSerial();

        return GetMachineIdUnix();
    }

    // ---------------------------------------------------------
    // Windows WMI lekérdezés (NEM hívódik meg nem-Windowson)
    // ---------------------------------------------------------
    static string GetWmiProperty(string className, string propertyName)
    {
        if (OperatingSystem.IsWindows())
        {
            try
            {
                // The class and property names are placed straight into the WQL text, so only the
                // fixed names passed by the public methods should reach here.
                using var searcher = new ManagementObjectSearcher(
                    $"SELECT {propertyName} FROM {className}"
                );

                // Only the first instance is read, because the return leaves the loop. A missing
                // or null property yields an empty string.
                foreach (ManagementObject mo in searcher.Get())
                {
                    return mo[propertyName]?.ToString() ?? string.Empty;
                }
            }
            catch
            {
                // csendben elnyeljük
            }
        }

        return string.Empty;
    }

    // ---------------------------------------------------------
    // MacOS hardware serial (system_profiler)
    // ---------------------------------------------------------
    static string GetMacSerial()
    {
        try
        {
            var p = Process.Start(new ProcessStartInfo
            {
                FileName = "system_profiler",
                Arguments = "SPHardwareDataType",
                RedirectStandardOutput = true,
                UseShellExecute = false
            });

            // The whole output is read before WaitForExit, so a full output pipe cannot leave the
            // child process blocked while this thread waits on it.
            string output = p!.StandardOutput.ReadToEnd();
            p.WaitForExit();

            foreach (var line in output.Split('\n'))
            {
                // A line such as "Serial Number (system): X" matches, and the text after the first
                // colon, trimmed, is returned. If no line matches, the result is empty.
                if (line.Trim().StartsWith("Serial Number"))
                    return line.Split(':')[1].Trim();
            }
        }
        catch
        {
        }

        return string.Empty;
    }

    // ---------------------------------------------------------
    // Linux/BSD machine-id
    // ---------------------------------------------------------
    static string GetMachineIdUnix()
    {
        try
        {
            string path = "/etc/machine-id";
            // A missing file, or a read error, gives an empty string.
            if (File.Exists(path))
                return File.ReadAllText(path).Trim();
        }
        catch
        {
        }

        return string.Empty;
    }
}
