using System.Net.Http;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using AldeZa.Helpers;
using AldeZa.Models;
using AldeZa.Services;
using static AldeZa.Tests.TestSupport;

namespace AldeZa.Tests;

public class ServicesTests
{
    [AvaloniaFact]
    public async Task CreateProject_HoldsTemplate_IntegrityCheckAcceptsIt_AndRefusesAMissingFile()
    {
        var project = NewProject();
        foreach (var file in ProjectCreator.FilesToCopy)
            Assert.True(File.Exists(Path.Combine(project.FullPath, file)), file);
        Assert.Same(project, Get<AppState>().ProjectInfo);

        ProjectPersistence.CreateProjectSignatureFile(project);
        var checker = new ProjectIntegrityChecker(project.FullPath, Get<AppState>());
        Assert.True(await checker.RunIntegrityCheck(project.Id));

        File.Delete(Path.Combine(project.FullPath, "js/App/lights.js"));
        bool ok = true;
        var texts = await Answering(async () => ok = await checker.RunIntegrityCheck(project.Id), "Ok");
        Assert.False(ok);
        Assert.Contains("lights.js", texts.Single());
    }

    [AvaloniaFact]
    public async Task Creators_RewriteTheirBlocks_JsParses_AndThePageLoadsWithoutConsoleErrors()
    {
        var project = NewProject("Gen");
        var state = Get<AppState>();
        state.CurrentNav.SelectedControlType = "Orbit Controls";
        state.CurrentLightsConfig.AllLights.Add(new PointLight { Name = "Key" });
        state.CurrentPPConfig.EnablePostProcessing = true;
        state.CurrentPPConfig.Bloom.UseBloomEffect = true;
        state.CurrentPPConfig.Order = ["bloomGroup"];
        state.CurrentSceneConfig.Fog.FogMode = "Linear";
        state.CurrentProjectConfig.UseCdnOrNpm = "rbFromNpm";

        await Get<ISceneCreator>().UpdateSceneAsync();
        await Get<ILightsCreator>().UpdateSceneLightsAsync();
        await Get<ICameraCreator>().UpdateSceneCameraAsync();
        await Get<ICamPoiCreator>().UpdateCameraPointsAsync();
        await Get<INavigationCreator>().UpdateControlsAsync();
        await Get<IPostProcessingCreator>().PostProcessingAddToScene();
        await Get<IProjectUpdate>().UpdateProjectSettings();
        await Answering(() => Get<IHtmlCreator>().FromCdnOrNPM(), "Ok");
        await Get<IHtmlCreator>().UpdateMainHtmlSetup();

        Assert.Contains("new Fog(", Read(project, "js/App/scene.js"));
        Assert.Contains("PointLight", Read(project, "js/App/lights.js"));
        Assert.Contains("PerspectiveCamera", Read(project, "js/App/camera.js"));
        Assert.Contains("OrbitControls", Read(project, "js/App/controls.js"));
        Assert.Contains("UnrealBloomPass", Read(project, "js/App/inBloom.js"));
        Assert.Contains("/node_modules/three", Read(project, "index.html"));
        Assert.True(Directory.Exists(Path.Combine(project.FullPath, "node_modules", "three")));

        await AssertModulesParse(project, Directory.GetFiles(Path.Combine(project.FullPath, "js"), "*.js", SearchOption.AllDirectories));

        await AssertPageLoads(project, "String(!!(window.app && app.scene && app.renderer))");
    }

    [AvaloniaFact]
    public async Task ObjectLoader_ReadsGltfAndObj_AndRefusesOtherFormats()
    {
        var dir = Directory.CreateTempSubdirectory("models-").FullName;
        var loader = new ObjectLoader();

        var gltf = await loader.LoadAsync("gltf", WriteGltf(dir));
        Assert.Contains("Red", gltf!.Stats.AllMaterials);
        Assert.Contains(gltf.Objects, o => o.Name.Contains("Tri"));

        var obj = await loader.LoadAsync("obj", WriteObj(dir));
        Assert.Equal(["Wood", "Steel"], obj!.Stats.AllMaterials.Where(m => m != "DefaultMaterial"));
        Assert.Contains(obj.Stats.ObjectTextures, t => t.EndsWith("wood.png"));

        var fbx = Path.Combine(dir, "chair.fbx");
        File.WriteAllText(fbx, "not a model");
        SceneRoot? refused = new();
        var texts = await Answering(async () => refused = await loader.LoadAsync("fbx", fbx), "Ok");
        Assert.Null(refused);
        Assert.StartsWith("Cannot read file from disk", texts.Single());
    }

    [AvaloniaFact]
    public async Task NodeServer_ServesTheProject_AndKillEndsIt()
    {
        var project = NewProject("Served");
        await NodeServerManager.StartNodeServerAsync(project.FullPath);
        Assert.True(await WebViewProvider.WaitForServerAsync("http://localhost:3000/", 20, 250));
        using var http = new HttpClient();
        Assert.Contains("<!--START_TITLE-->", await http.GetStringAsync("http://localhost:3000/"));

        await NodeServerManager.KillAllNodeJs();
        Assert.False(await WebViewProvider.WaitForServerAsync("http://localhost:3000/", 2, 100));
    }

    [AvaloniaFact]
    public async Task UsdServer_WritesTheUploadedUsdz_IntoAssetsModel()
    {
        var project = NewProject("Usd");
        var state = Get<AppState>();
        state.CurrentModelState.Path = "/models/My Chair.glb";
        var server = UsdExportServer.Instance(state, Get<IProjectCreator>(), "Exports", _ => { }, () => { });
        _ = server.StartAsync();
        _ = server.StartAsync();

        using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        var request = new HttpRequestMessage(HttpMethod.Post, $"http://localhost:{UsdExportServer.Port}/upload/") { Content = new ByteArrayContent([1, 2, 3]) };
        request.Headers.Add("X-Model-Name", "My_Chair");
        var response = await http.SendAsync(request);

        Assert.True(response.IsSuccessStatusCode);
        Assert.Equal([1, 2, 3], await File.ReadAllBytesAsync(Path.Combine(project.FullPath, "assets", "model", "My_Chair.usdz")));
    }
}
