using System.IO;
using AldeZa.Helpers;
using AldeZa.Models;

namespace AldeZa.Services;

/// <summary>
/// Creates a project folder from the web template shipped in Assets/Template, and copies files
/// into it and out of it.
/// </summary>
public class ProjectCreator(AppState appState) : IProjectCreator
{
    /// <summary>The project's folders; callers index them ([1] model, [4] other assets, [5] images).</summary>
    public static readonly string[] FoldersToCopy = ["assets", "assets/model", "css", "js", "assets/other", "images", "js/App"];

    /// <summary>The template files every project holds, relative to the project folder.</summary>
    public static readonly string[] FilesToCopy =
    [
        "index.html", "css/style.css", "js/main.js", "js/MainApp.js",
        "js/App/Raycaster.js", "js/App/model.js", "js/App/lights.js", "js/App/camera.js", "js/App/controls.js",
        "js/App/scene.js", "js/App/renderer.js", "js/App/ARmanager.js", "js/App/ARsupport.js", "js/App/TweenClass.js",
        "js/App/sprites.js", "js/App/inBloom.js", "js/App/IoDataHandler.js", "js/App/Resize.js",
        "js/App/usdzExporter.js", "js/App/gltfExporter.js"
    ];

    public static string TemplateFolder => Path.Combine(AppContext.BaseDirectory, "Assets", "Template");

    public Project CurrentProject { get; private set; } = new();

    public void CheckAndCreateProject(string name, string root, bool copyCurrent = false)
    {
        var fullPath = Path.Combine(root, name);
        // A copy of the open project under the new name; the template fills in what it lacks.
        if (copyCurrent && Directory.Exists(CurrentProject.FullPath))
            foreach (var file in Directory.GetFiles(CurrentProject.FullPath, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(fullPath, Path.GetRelativePath(CurrentProject.FullPath, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy)!);
                File.Copy(file, copy);
            }
        foreach (var folder in FoldersToCopy)
            Directory.CreateDirectory(Path.Combine(fullPath, folder));
        foreach (var file in FilesToCopy)
        {
            var target = Path.Combine(fullPath, file);
            if (!File.Exists(target))
                File.Copy(Path.Combine(TemplateFolder, file), target);
        }

        CurrentProject = new Project
        {
            Name = name,
            FullPath = fullPath,
            ProjectFolders = string.Join(";", FoldersToCopy),
            SourceFolders = TemplateFolder,
            SourceFiles = string.Join(";", FilesToCopy)
        };
        appState.ProjectInfo = CurrentProject;
    }

    public void RestoreProject(Project project)
    {
        CurrentProject = project;
        appState.ProjectInfo = project;
    }

    public string FileCopy(string sourcePath, string subFolder)
    {
        var fileName = CleanInvalidPathChars(Path.GetFileName(sourcePath));
        var folder = Path.Combine(CurrentProject.FullPath, subFolder);
        Directory.CreateDirectory(folder);
        var target = Path.Combine(folder, fileName);
        if (!string.Equals(Path.GetFullPath(sourcePath), Path.GetFullPath(target), StringComparison.Ordinal))
            File.Copy(sourcePath, target, true);
        AssetTracker.Register(sourcePath, Path.Combine(subFolder, fileName));
        return fileName;
    }

    public void FileDelete(string fileOrPath, string subFolder)
    {
        if (string.IsNullOrEmpty(fileOrPath) || string.IsNullOrEmpty(CurrentProject.FullPath)) return;
        var target = Path.Combine(CurrentProject.FullPath, subFolder, CleanInvalidPathChars(Path.GetFileName(fileOrPath)));
        if (File.Exists(target))
            File.Delete(target);
    }

    /// <summary>Deletes the folder with everything in it, whatever recursive says.</summary>
    public void DirectoryDelete(string path, bool recursive)
    {
        if (Directory.Exists(path))
            Directory.Delete(path, true);
    }

    /// <summary>Replaces characters not allowed in file names and spaces with '_'; the extension dot stays.</summary>
    public string CleanInvalidPathChars(string name)
    {
        foreach (var c in Path.GetInvalidFileNameChars().Append(' '))
            name = name.Replace(c, '_');
        return name;
    }
}
