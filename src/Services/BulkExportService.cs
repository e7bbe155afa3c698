using System.IO;
using AldeZa.Helpers;

namespace AldeZa.Services;

/// <summary>
/// Makes one project per model of the bulk list in the bulk export folder, with the sections
/// the bulk config includes, from the current settings.
/// </summary>
public class BulkExportService(AppState appState, IProjectCreator projectCreator, IObjectCreator objectCreator,
    IProjectUpdate projectUpdate, ISceneCreator sceneCreator, ILightsCreator lightsCreator, ICameraCreator cameraCreator,
    ICamPoiCreator camPoiCreator, INavigationCreator navigationCreator, IPostProcessingCreator postProcessingCreator,
    IHtmlCreator htmlCreator) : IBulkExportService
{
    public async Task ExportAll()
    {
        var config = appState.CurrentBulkExportConfig;
        var project = projectCreator.CurrentProject;
        var projectInfo = appState.ProjectInfo;
        var modelPath = appState.CurrentModelState.Path;
        try
        {
            foreach (var path in config.ModelPaths.ToList())
            {
                var name = projectCreator.CleanInvalidPathChars(Path.GetFileNameWithoutExtension(path));
                NotificationService.Status.Message = $" | Bulk export: {name}";
                projectCreator.CheckAndCreateProject(name, config.BulkExportFolder);
                appState.CurrentModelState.Path = path;
                await objectCreator.LoadObjToScene(true);

                if (config.IncludeProjSettings) await projectUpdate.UpdateProjectSettings();
                if (config.IncludeSceneSetup) await sceneCreator.UpdateSceneAsync();
                if (config.IncludeLightSetup) await lightsCreator.UpdateSceneLightsAsync();
                if (config.IncludeCameraSetup) await cameraCreator.UpdateSceneCameraAsync();
                if (config.IncludeCameraViews) await camPoiCreator.UpdateCameraPointsAsync();
                if (config.IncludeOrbitControls) await navigationCreator.UpdateControlsAsync();
                if (config.IncludePostProcessing) await postProcessingCreator.PostProcessingAddToScene(true);
                if (config.IncludeHtmlSetup) await htmlCreator.UpdateMainHtmlSetup();
                if (appState.CurrentProjectConfig.UseCdnOrNpm == "rbFromNpm")
                    await htmlCreator.BuildNodePackages(projectCreator.CurrentProject.FullPath, true);
            }
            NotificationService.Status.Message = $" | Bulk export done: {config.ModelPaths.Count} projects in {config.BulkExportFolder}";
        }
        finally
        {
            projectCreator.RestoreProject(project);
            appState.ProjectInfo = projectInfo;
            appState.CurrentModelState.Path = modelPath;
        }
    }
}
