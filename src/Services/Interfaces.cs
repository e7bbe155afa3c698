using System.ComponentModel;
using AldeZa.Models;

namespace AldeZa.Services;

public interface IHtmlCreator
{
    Task<bool> UpdateMainHtmlSetup();
    /// <summary>
    /// relativeSegments are path parts under the current project's folder, for example "js",
    /// "MainApp.js".
    /// </summary>
    Task<bool> EditHTML(string startString, string endString, string textReplace, params string[] relativeSegments);
    string SetImportMap();
    /// <summary>
    /// Several marker pairs replaced in one file.
    /// </summary>
    Task<bool> EditHTMLBatch(List<(string StartMarker, string EndMarker, string Replacement)> replacements, params string[] relativeSegments);
    Task StringReplace(string search, string replace, params string[] relativeSegments);
    Task ReplaceLine(string search, string replace, params string[] relativeSegments);
    Task CleanFileWhiteSpace(params string[] relativeSegments);
    Task SetHelpAndExport();
    Task SetFullScreenButton();
    Task SetAllHtmlElements();
    void SetMappingControls();
    void SetMaterialControls();
    string SetStatistics();
    string AddArrowHelper();
    string AddGridAndAxisHelper();
    string SetCameraHelper();
    string AddObjHelper();
    void SetAnimations();
    string SetAnimJsLogic();
    void SetCameras();
    string SetCameraJsLogic();
    Task SetMainMenu();
    string WriteMainImports();
    Task<bool> RunCodeMinification();
    Task<bool> RestoreOriginalFiles();
    Task FromCdnOrNPM();
    /// <summary>
    /// Bulk export passes true.
    /// </summary>
    Task<bool> BuildNodePackages(string projectFullPath, bool fromBulkPage = false);
}

public interface ISceneCreator
{
    Task UpdateSceneAsync();
}

public interface ILightsCreator
{
    Task UpdateSceneLightsAsync();
    Task AddGizmoControl(string selectedLightName);
    Task ClearEditor();
}

public interface ICameraCreator
{
    Task UpdateSceneCameraAsync();
}

public interface ICamPoiCreator
{
    Task UpdateCameraPointsAsync();
}

public interface INavigationCreator
{
    Task UpdateControlsAsync();
    Task UseDragControls();
}

public interface IPostProcessingCreator
{
    /// <summary>
    /// Bulk export passes true.
    /// </summary>
    Task<bool> PostProcessingAddToScene(bool isFromBulk = false);
}

public interface IMenuLayoutService
{
    Dictionary<string, string> RenderMainMenu(string position, IEnumerable<MenuItem> items, CamPointConfig config);
}

public interface IProjectCreator
{
    Project CurrentProject { get; }
    void CheckAndCreateProject(string name, string root, bool copyCurrent = false);
    void RestoreProject(Project project);
    /// <summary>
    /// Returns the copy's file name in that subfolder. Callers build project paths and page URLs
    /// from it, not from the source name.
    /// </summary>
    string FileCopy(string sourcePath, string subFolder);
    void FileDelete(string fileOrPath, string subFolder);
    void DirectoryDelete(string path, bool recursive);
    /// <summary>
    /// Used for both project folder names and copied file names.
    /// </summary>
    string CleanInvalidPathChars(string name);
}

public interface IObjectCreator
{
    Task EnsureUsdExporterPresence();
    Task LoadObjToScene(bool doNotGenerateUsdzFile);
    Task SetTexturesForObject();
}

public interface IProjectUpdate
{
    Task UpdateProjectSettings();
}

/// <summary>
/// Changes to ProgressValue are announced through PropertyChanged.
/// </summary>
public interface IProgressService : INotifyPropertyChanged
{
    double ProgressValue { get; }
    void Report(double value);
}

public interface IBulkExportService
{
    Task ExportAll();
}
