using System.IO;
using AldeZa.Helpers;
using Newtonsoft.Json;

namespace AldeZa.Services;

/// <summary>
/// Makes one project per model of the bulk list in the bulk export folder, with the sections
/// the bulk config includes, from the current settings.
/// </summary>
public class BulkExportService(AppState appState, IProjectCreator projectCreator, IObjectCreator objectCreator,
    IProjectUpdate projectUpdate, ISceneCreator sceneCreator, ILightsCreator lightsCreator, ICameraCreator cameraCreator,
    ICamPoiCreator camPoiCreator, INavigationCreator navigationCreator, IPostProcessingCreator postProcessingCreator,
    IHtmlCreator htmlCreator, ObjectLoader objectLoader) : IBulkExportService
{
    /// <summary>
    /// Set by the main window: shows the page in its web view and runs the script there once it
    /// has loaded, giving the script's result. Without it (or the Node server) no USDZ is made.
    /// </summary>
    public Func<Uri, string, Task<string>>? RequestPageScript { get; set; }

    public async Task ExportAll()
    {
        var config = appState.CurrentBulkExportConfig;
        var project = projectCreator.CurrentProject;
        var projectInfo = appState.ProjectInfo;
        // The Model tab's own model state (its preview and undo history follow it) is left alone:
        // each model gets a copy of it for the generators.
        var modelState = appState.CurrentModelState;
        var loadedModel = appState.CurrentLoadedModel;
        var made = new List<(string Folder, string Model)>();
        try
        {
            foreach (var path in config.ModelPaths.ToList())
            {
                var name = projectCreator.CleanInvalidPathChars(Path.GetFileNameWithoutExtension(path));
                NotificationService.Status.Message = $" | Bulk export: {name}";
                // Animations and cameras are written from the loaded model, so each project gets its own.
                appState.CurrentLoadedModel = await objectLoader.LoadAsync(Path.GetExtension(path).TrimStart('.'), path, true);
                if (appState.CurrentLoadedModel == null) continue;
                projectCreator.CheckAndCreateProject(name, config.BulkExportFolder);
                appState.CurrentModelState = DeepCopyHelper.Clone(modelState)!;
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
                {
                    await htmlCreator.BuildNodePackages(projectCreator.CurrentProject.FullPath, true);
                    await htmlCreator.EditHTML("<!--START_IMPORT_MAP-->", "<!--END_IMPORT_MAP-->", htmlCreator.SetImportMap(), "index.html");
                }
                made.Add((projectCreator.CurrentProject.FullPath, projectCreator.CleanInvalidPathChars(Path.GetFileName(path))));
            }
            if (RequestPageScript != null && appState.CurrentProjectConfig.UseNodeServer && made.Count > 0)
                await ExportUsdz(config.BulkExportFolder, made, project.FullPath);
            NotificationService.Status.Message = $" | Bulk export done: {made.Count} projects in {config.BulkExportFolder}";
        }
        finally
        {
            projectCreator.RestoreProject(project);
            appState.ProjectInfo = projectInfo;
            appState.CurrentModelState = modelState;
            appState.CurrentLoadedModel = loadedModel;
        }
    }

    /// <summary>
    /// USDZ through the USD export server's bulk branch: the Node server serves each project in
    /// turn (its import map wants node_modules at the root), its page loads the model and posts it
    /// with the model's path in the bulk folder; the server writes &lt;name&gt;.usdz beside it. Then
    /// the preview serves and shows the current project again.
    /// </summary>
    private async Task ExportUsdz(string bulkFolder, List<(string Folder, string Model)> models, string projectFolder)
    {
        _ = UsdExportServer.Instance(appState, projectCreator, bulkFolder, msg => NotificationService.Status.Message = msg, () => { }).StartAsync();
        foreach (var (folder, model) in models)
        {
            await NodeServerManager.KillAllNodeJs();
            await NodeServerManager.StartNodeServerAsync(folder);
            var headers = JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                ["X-Model-Path"] = $"{Path.GetFileName(folder)}/{ProjectCreator.FoldersToCopy[1]}/{model}",
                ["X-Model-Ext"] = Path.GetExtension(model).TrimStart('.')
            });
            if (await WebViewProvider.WaitForServerAsync("http://localhost:3000/", 20, 250))
                await RequestPageScript!(new Uri("http://localhost:3000/?bulk=" + Uri.EscapeDataString(model)),
                    $"import('./js/App/usdzExporter.js').then(m => m.exportObjAsUSD({JsonConvert.SerializeObject(Path.GetFileNameWithoutExtension(model))}, {UsdExportServer.Port}, {headers}))");
        }
        await NodeServerManager.KillAllNodeJs();
        if (string.IsNullOrEmpty(projectFolder)) return;
        await NodeServerManager.StartNodeServerAsync(projectFolder);
        await WebViewProvider.WaitForServerAsync("http://localhost:3000/", 20, 250);
        await RequestPageScript!(new Uri(WebViewProvider.ServerAddress), "");
    }
}
