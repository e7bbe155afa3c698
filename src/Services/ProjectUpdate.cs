namespace AldeZa.Services;

/// <summary>
/// Writes the project tab's include/add switches (helpers, stats, full screen button, HTML
/// elements, help and export, menu) into the project's web files.
/// </summary>
public class ProjectUpdate : IProjectUpdate
{
    private readonly IProjectCreator _projectCreator;
    private readonly IHtmlCreator _htmlCreator;

    public ProjectUpdate(IProjectCreator projectCreator, IHtmlCreator htmlCreator)
    {
        _projectCreator = projectCreator;
        _htmlCreator = htmlCreator;
    }

    public async Task UpdateProjectSettings()
    {
        if (string.IsNullOrEmpty(_projectCreator.CurrentProject.FullPath)) return;

        // Help and export go first: they set the Extras menu entry and change the import list
        // that is written below.
        await _htmlCreator.SetHelpAndExport();

        // The builders add or remove their imports as they run, so the import block is built last.
        var mainApp = new List<(string StartMarker, string EndMarker, string Replacement)>
        {
            ("/*! START_STATS */", "/*! END_STATS */", _htmlCreator.SetStatistics()),
            ("/*! START_HELPERS */", "/*! END_HELPERS */", _htmlCreator.AddGridAndAxisHelper()),
            ("/*! START_ARROW_HELPER */", "/*! END_ARROW_HELPER */", _htmlCreator.AddArrowHelper()),
            ("/*! START_CAMERA_HELPER */", "/*! END_CAMERA_HELPER */", _htmlCreator.SetCameraHelper()),
        };
        mainApp.Add(("/*! START_ALL_MAIN_IMPORTS */", "/*! END_ALL_MAIN_IMPORTS */", _htmlCreator.WriteMainImports()));
        await _htmlCreator.EditHTMLBatch(mainApp, "js", "MainApp.js");

        // The object helper lives in the model loader's callback.
        await _htmlCreator.EditHTML("/*! START_OBJ_HELPER */", "/*! END_OBJ_HELPER */", _htmlCreator.AddObjHelper(), "js", "App", "model.js");

        await _htmlCreator.SetFullScreenButton();
        await _htmlCreator.SetAllHtmlElements();
        await _htmlCreator.SetMainMenu();
    }
}
