using System.IO;

namespace AldeZa.Helpers;

/// <summary>
/// Keeps the install id in the user's application data folder.
/// </summary>
public static class SgrStrict
{
    /// <summary>
    /// SpecialFolderOption.Create makes the application data folder if it is missing. The AldeZa
    /// subfolder is made by the writer.
    /// </summary>
    private static string StorePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create),
        "AldeZa", "install.id");

    public static void SgwStrict(string guid)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(StorePath)!);
        // Replaces any stored id.
        File.WriteAllText(StorePath, guid);
    }

    public static string SgwlStrict()
    {
        try
        {
            // Trimmed, so a trailing newline does not change the id. A missing file or an
            // IOException gives an empty string.
            return File.Exists(StorePath) ? File.ReadAllText(StorePath).Trim() : string.Empty;
        }
        catch (IOException)
        {
            return string.Empty;
        }
    }
}
