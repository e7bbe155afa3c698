using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Input.Raw;
using Avalonia.Media;
using Avalonia.VisualTree;
using Avalonia.Xaml.Interactions.DragAndDrop;
using AldeZa.Helpers;
using AldeZa.Models;
using AldeZa.Services;
using AldeZa.UserControls;
using AldeZa.ViewModels;
using AldeZa.Views;
using static AldeZa.Tests.TestSupport;

namespace AldeZa.Tests;

public class SceneTests
{
    /// <summary>The Scene tab on its view model, in a shown window that dialogs belong to, as the main window hosts it.</summary>
    private static SceneSetup SceneTab()
    {
        Picker.Register();
        var tab = new SceneSetup { DataContext = Get<SceneSetupViewModel>() };
        // The window is set as the main window so dialogs have an owner.
        App.MainWindow = new Window { Content = tab, Width = 500, Height = 800 };
        App.MainWindow.Show();
        return tab;
    }

    private static T Named<T>(Visual root, string name) where T : Control =>
        root.GetVisualDescendants().OfType<T>().First(c => c.Name == name);

    private static string Png(string folder, string name)
    {
        var path = Path.Combine(folder, name);
        // A real, decodable PNG, so loading it produces an environment map image.
        using var bitmap = new SkiaSharp.SKBitmap(256, 128);
        bitmap.Erase(SkiaSharp.SKColors.SkyBlue);
        File.WriteAllBytes(path, bitmap.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100).ToArray());
        return path;
    }

    /// <summary>
    /// Line endings are normalised so the "\n" in the expected snippets matches on any platform.
    /// </summary>
    private static string Text(Project project, string file) => Read(project, file).ReplaceLineEndings("\n");

    [AvaloniaFact]
    public async Task UpdateScene_FromTheTab_WritesEachBackgroundFogToneMappingOverrideAndAr_AndReloads()
    {
        var project = NewProject("Scene");
        var vm = Get<SceneSetupViewModel>();
        var tab = SceneTab();
        int reloads = 0;
        Action reload = () => reloads++;
        vm.RequestReload += reload;
        // The space in the file name is written as an underscore in the project copy; the fourth
        // case and the file check after the loop expect studio_sky.png.
        Picker.Next.Enqueue([Png(Directory.CreateTempSubdirectory("env-").FullName, "studio sky.png")]);
        await Click(tab.FindControl<Button>("loadEnvMap")!);
        Assert.NotNull(vm.EnvMapImage);
        tab.FindControl<ColorPicker>("sceneLoadBckgColor")!.Color = Colors.Red;
        tab.FindControl<CheckBox>("enableArButtons")!.IsChecked = true;
        tab.FindControl<CheckBox>("sceneUseSunSky")!.IsChecked = false;

        (int bckg, string fog, int tone, int mtl, bool ar, string scene, string renderer)[] cases =
        [
            (0, "noFog", 1, 0, false, "let sky = null;\n/*! END_SCENE */", "new WebGLRenderer({ antialias: true });"),
            (1, "linearFog", 5, 1, false, "new Fog('#FFFFFF', 1, 100);", "alpha: true, premultipliedAlpha: false"),
            (2, "exp2Fog", 6, 3, false, "new Color('#FF0000');", "renderer.toneMapping = AgXToneMapping;"),
            (3, "noFog", 7, 5, true, "textureLoader.load('assets/other/studio_sky.png');", "renderer.xr.enabled = true;"),
            (4, "linearFog", 2, 7, false, "textureEquirec.mapping = EquirectangularReflectionMapping;", "renderer.toneMapping = LinearToneMapping;"),
        ];
        // Indexed by the override type's SelectedIndex. Index 0 means no override, and empty
        // entries are indices no case uses.
        string[] materials = ["", "MeshStandardMaterial", "", "MeshPhongMaterial", "", "MeshNormalMaterial", "", "MeshDepthMaterial"];
        foreach (var c in cases)
        {
            tab.FindControl<ComboBox>("sceneUseBckg")!.SelectedIndex = c.bckg;
            tab.FindControl<RadioButton>(c.fog)!.IsChecked = true;
            tab.FindControl<ComboBox>("webglToneMappingType")!.SelectedIndex = c.tone;
            tab.FindControl<CheckBox>("sceneUseOverrideMtl")!.IsChecked = c.mtl > 0;
            tab.FindControl<ComboBox>("sceneUseOverrideMtlType")!.SelectedIndex = c.mtl;
            tab.FindControl<CheckBox>("enableAR")!.IsChecked = c.ar;
            await Click(tab.FindControl<Button>("updateScene")!);

            var scene = Text(project, "js/App/scene.js");
            Assert.Contains(c.scene, scene);
            Assert.Contains(c.renderer, Read(project, "js/App/renderer.js"));
            Assert.Equal(c.fog == "exp2Fog", scene.Contains("new FogExp2('#FFFFFF', 0.02);"));
            Assert.Equal(c.mtl > 0, scene.Contains($"new {materials[c.mtl]}(") && scene.Contains("scene.overrideMaterial = mtlOverride;"));
            Assert.Equal(c.ar, Read(project, "js/MainApp.js").Contains("new ARmanager(this.renderer"));
            Assert.Equal(c.ar, Read(project, "js/App/ARmanager.js").Contains("const reticleColor = '#00FF00';"));
            Assert.Equal(c.ar, Read(project, "js/App/ARsupport.js").Contains("const usdzUrl = 'assets/model/"));
            Assert.Equal(c.ar, Read(project, "index.html").Contains("<div id=\"arui\" class=\"arButtons middlePos\""));
            await AssertModulesParse(project, "js/App/scene.js", "js/App/renderer.js", "js/MainApp.js", "js/App/ARmanager.js", "js/App/ARsupport.js");
        }
        Assert.True(File.Exists(Path.Combine(project.FullPath, "assets/other/studio_sky.png")));
        // One reload per Update Scene click in the loop. The antialias click below comes after
        // this count.
        Assert.Equal(cases.Length, reloads);
        // Antialias off on an opaque background.
        tab.FindControl<CheckBox>("webglAA")!.IsChecked = false;
        await Click(tab.FindControl<Button>("updateScene")!);
        Assert.Contains("new WebGLRenderer({ antialias: false });", Read(project, "js/App/renderer.js"));
        // Set back because the view model comes from Get and its settings carry over to tests run
        // after this one.
        tab.FindControl<CheckBox>("webglAA")!.IsChecked = true;
        // Unsubscribed so later tests don't increment this counter.
        vm.RequestReload -= reload;
        ((Window)tab.Parent!).Close();
    }

    [AvaloniaFact]
    public async Task UpdateScene_ScreenImageWithoutImage_AsksForOne_AndOverrideWithoutType_WritesNoOverride()
    {
        var project = NewProject("NoImage");
        var vm = Get<SceneSetupViewModel>();
        var tab = SceneTab();
        await Click(tab.FindControl<Button>("removeEnvMap")!);
        // An empty path means there is no image for the screen-map background.
        vm.CurrentSceneConfig.EnvMap.SceneImgBckgPath = "";
        tab.FindControl<ComboBox>("sceneUseBckg")!.SelectedIndex = (int)BckgType.ScreenMap;
        tab.FindControl<CheckBox>("sceneUseOverrideMtl")!.IsChecked = true;
        // Override switched on but with no type, so no override may be written.
        tab.FindControl<ComboBox>("sceneUseOverrideMtlType")!.SelectedIndex = (int)OverrideMtlType.None;

        // The message is shown once the dispatcher runs again, after the files are written.
        var texts = await Answering(async () => { await Click(tab.FindControl<Button>("updateScene")!); await Task.Delay(300); }, "Ok");

        Assert.StartsWith("Please load image for your background.", texts.Single());
        var scene = Read(project, "js/App/scene.js");
        Assert.DoesNotContain("textureLoader", scene);
        Assert.DoesNotContain("overrideMaterial", scene);
        ((Window)tab.Parent!).Close();
    }

    [AvaloniaFact]
    public async Task OverrideMaterialType_ShowsTheFieldsThatTypeWrites()
    {
        var vm = Get<SceneSetupViewModel>();
        var tab = SceneTab();
        var type = tab.FindControl<ComboBox>("sceneUseOverrideMtlType")!;
        var color = tab.FindControl<ColorPicker>("sceneOverrideMtlColor")!;
        // Each tuple gives the type index, then whether the colour field, the physical fields and
        // the Phong fields are shown.
        foreach (var (mtl, colour, metal, phong) in new[] { (1, true, true, false), (3, true, false, true), (4, true, false, false), (5, false, false, false), (7, false, false, false) })
        {
            type.SelectedIndex = mtl;
            Assert.Equal((colour, metal, phong), (color.IsVisible, vm.IsPhisical, vm.IsPong));
        }
        ((Window)tab.Parent!).Close();
    }

    /// <summary>The post-processing window the Scene tab opens, laid out; dialogs belong to it.</summary>
    private static async Task<PostProcessing> OpenPostProcessing()
    {
        var tab = SceneTab();
        await Click(tab.FindControl<Button>("openPostProcessing")!);
        var window = (PostProcessing)Get<PostProcessingViewModel>().HostWindow!;
        Assert.True(window.IsVisible);
        ((Window)tab.Parent!).Close();
        App.MainWindow = window;
        // Lays out the window so its named controls exist among the visual descendants and can be
        // positioned for the drag.
        window.UpdateLayout();
        return window;
    }

    [AvaloniaFact]
    public async Task PostProcessing_FromTheSceneTab_EffectsInTheListOrder_AndDisableRestoresThePlainRender()
    {
        var project = NewProject("Effects");
        var state = Get<AppState>();
        // Type 0 is not among the combined or stereo types that post processing refuses.
        state.CurrentCameraConfig.CamType = 0;
        var vm = Get<PostProcessingViewModel>();
        int reloads = 0;
        Action reload = () => reloads++;
        vm.RequestReload += reload;
        var window = await OpenPostProcessing();
        // The window edits the state's composer itself, not a copy.
        Assert.Same(vm.CurrentPP, state.CurrentPPConfig);

        window.FindControl<CheckBox>("enablePostProcessing")!.IsChecked = true;
        Named<CheckBox>(window, "useOutlineEffect").IsChecked = true;
        Named<CheckBox>(window, "useBloomEffect").IsChecked = true;
        Named<CheckBox>(window, "useAO").IsChecked = true;
        Named<ComboBox>(window, "aoCombo").SelectedIndex = 1;
        Named<CheckBox>(window, "useAA").IsChecked = true;
        Named<ComboBox>(window, "aaCombo").SelectedIndex = 1;
        // The last group is dragged by its title onto the first one and takes its place.
        var order = vm.Groups.Select(g => g.Key).ToList();
        var first = Named<Border>(window, order[0]);
        var last = vm.Groups[^1];
#pragma warning disable CS0618
        var data = new DataObject();
        data.Set(ContextDropBehaviorBase.DataFormat, last);
        // DragDrop takes window coordinates, so a point inside the first group is translated from
        // that group to the window.
        var at = first.TranslatePoint(new Point(20, 40), window)!.Value;
        window.DragDrop(at, RawDragEventType.DragEnter, data, DragDropEffects.Move);
        window.DragDrop(at, RawDragEventType.Drop, data, DragDropEffects.Move);
#pragma warning restore CS0618
        // The last key goes to the front, and its old slot, now index 4 of five, is dropped;
        // [a,b,c,d] becomes [d,a,b,c,d], then [d,a,b,c]. This is what the drop must produce.
        order.Insert(0, order[^1]);
        order.RemoveAt(4);
        Assert.Equal(order, state.CurrentPPConfig.Order);

        await Click(window.FindControl<Button>("btnPostPApply")!);
        var passes = Read(project, "js/App/inBloom.js");
        var pass = new Dictionary<string, string> { ["outlineGroup"] = "(outlinePass);", ["bloomGroup"] = "(bloomPass);", ["ambOccGroup"] = "( ssaoPass );", ["antiAliasingGroup"] = "( fxaaPass );" };
        // Each pass's position in the file, with renderPass first and outputPass last. IndexOf
        // gives -1 for a missing pass, which the check below rejects.
        var where = order.Select(k => pass[k]).Prepend("( renderPass );").Append("( outputPass );").Select(p => passes.IndexOf("composer.addPass" + p)).ToList();
        // Every pass must be present and ascending. The file text is the failure message, so a
        // wrong order can be read from the output.
        Assert.True(where.All(i => i >= 0) && where.SequenceEqual(where.Order()), passes);
        var main = Read(project, "js/MainApp.js");
        Assert.Contains("this.composer.render(this.scene, this.camera);", main);
        Assert.Contains("import { addEffects as Composer } from './App/inBloom.js';", main);
        await AssertModulesParse(project, "js/App/inBloom.js", "js/MainApp.js");

        window.FindControl<CheckBox>("enablePostProcessing")!.IsChecked = false;
        await Click(window.FindControl<Button>("btnPostPApplyClose")!);
        main = Text(project, "js/MainApp.js");
        Assert.Contains("/*! START_WHO_RENDER_SCENE */\n        this.renderer.render(this.scene, this.camera);\n/*! END_WHO_RENDER_SCENE */", main);
        Assert.DoesNotContain("addEffects as Composer", main);
        Assert.DoesNotContain("addPass", Read(project, "js/App/inBloom.js"));
        Assert.False(window.IsVisible);
        // One reload from Apply and one from Apply and Close.
        Assert.Equal(2, reloads);
        vm.RequestReload -= reload;
    }

    [AvaloniaFact]
    public async Task PostProcessing_WithACombinedOrStereoCamera_IsRefusedInTheWindow_AndNothingIsWritten()
    {
        var project = NewProject("Stereo");
        // A camera type that post processing refuses, as the message below confirms.
        Get<AppState>().CurrentCameraConfig.CamType = 4;
        var window = await OpenPostProcessing();
        window.FindControl<CheckBox>("enablePostProcessing")!.IsChecked = true;

        var texts = await Answering(() => Click(window.FindControl<Button>("btnPostPApplyClose")!), "Ok");

        Assert.StartsWith("Post processing isn't supported with Combined or Stereo camera types.", texts.Single());
        // A refusal unchecks the switch and leaves the window open.
        Assert.False(window.FindControl<CheckBox>("enablePostProcessing")!.IsChecked);
        Assert.True(window.IsVisible);
        Assert.DoesNotContain("addPass", Read(project, "js/App/inBloom.js"));
        // Reset so later tests don't inherit a refused camera type.
        Get<AppState>().CurrentCameraConfig.CamType = 0;
        window.Close();
    }

    [AvaloniaFact]
    public async Task ProjectLoad_GivesThePostProcessingWindowTheLoadedComposer_OrKeepsOneWhenTheFileHasNone()
    {
        var project = NewProject("Saved");
        var state = Get<AppState>();
        var vm = Get<PostProcessingViewModel>();
        state.CurrentProjectConfig.UseNodeServer = false;
        var file = Path.Combine(project.FullPath, "Saved.3proj");
        var saved = new Composer { EnablePostProcessing = true, Order = ["antiAliasingGroup", "bloomGroup"] };
        (var own, state.CurrentPPConfig) = (state.CurrentPPConfig, saved);
        ProjectPersistence.SaveProject(state, file);
        // A null composer saves a second project whose file has none.
        state.CurrentPPConfig = null!;
        ProjectPersistence.SaveProject(state, file.Replace("Saved.", "Bare."));
        state.CurrentPPConfig = own;
        Host();

        await Get<ProjectSetupViewModel>().LoadProjectInternalAsync(file);
        Assert.Same(state.CurrentPPConfig, vm.CurrentPP);
        Assert.True(vm.CurrentPP.EnablePostProcessing);
        // The saved order comes first, and the groups it lacks follow it.
        Assert.Equal(["antiAliasingGroup", "bloomGroup", "outlineGroup", "ambOccGroup"], vm.Groups.Select(g => g.Key));

        await Get<ProjectSetupViewModel>().LoadProjectInternalAsync(file.Replace("Saved.", "Bare."));
        // Loading a file without a composer still leaves one in the state, and it is the one the
        // window edits.
        Assert.NotNull(state.CurrentPPConfig);
        Assert.Same(state.CurrentPPConfig, vm.CurrentPP);
    }

    [AvaloniaFact]
    public async Task GeneratedPage_WithSceneSettingsAndEveryEffect_LoadsWithoutConsoleErrors()
    {
        var project = NewProject("Page");
        // Unpacked first (offline: node_modules.zip), so the NPM switches below only rewrite the page.
        await Answering(() => Get<IHtmlCreator>().BuildNodePackages(project.FullPath), "Ok");
        var state = Get<AppState>();
        state.CurrentProjectConfig.UseNodeServer = true; // NPM packages are for projects on the Node server
        state.CurrentProjectConfig.UseCdnOrNpm = "rbFromNpm";
        state.CurrentCameraConfig.CamType = 2; // orthographic
        var scene = Get<SceneSetupViewModel>();
        Host();
        Picker.Next.Enqueue([Png(Directory.CreateTempSubdirectory("env-").FullName, "sphere.png")]);
        await scene.LoadEnvMapCommand.ExecuteAsync(null);
        var config = scene.CurrentSceneConfig;
        (config.EnvMap.SceneUseBckg, config.Fog.FogMode, config.WebGl.WebglToneMappingType) = ((int)BckgType.ScreenSphereMap, "Exp2", 5);
        (config.SunSky.SceneUseSunSky, config.SunSky.SceneCubeCamera, config.ArVr.EnableAR, config.ArVr.EnableArButtons) = (true, true, true, true);
        (config.OverrideMaterial.SceneUseOverrideMtl, config.OverrideMaterial.SceneUseOverrideMtlType) = (true, (int)OverrideMtlType.Physical);
        var pp = Get<PostProcessingViewModel>();
        (pp.CurrentPP.EnablePostProcessing, pp.CurrentPP.Outline.UseOutlineEffect, pp.CurrentPP.Bloom.UseBloomEffect) = (true, true, true);
        (pp.CurrentPP.AO.UseAO, pp.CurrentPP.AO.AoCombo, pp.CurrentPP.AA.UseAA, pp.CurrentPP.AA.AaCombo) = (true, 3, true, 2);
        pp.MoveGroup(pp.Groups[3], pp.Groups[0]);
        (pp.CurrentPP.AO.GTAO.GtaoRadius, pp.CurrentPP.AO.GTAO.GtaoSamples) = (0.6, 8);

        await scene.UpdateSceneCommand.ExecuteAsync(null);
        await Get<ICameraCreator>().UpdateSceneCameraAsync();
        await pp.ApplyCommand.ExecuteAsync(null);
        await Answering(() => Get<IHtmlCreator>().FromCdnOrNPM());

        // Camera type and server mode are reset even when the page check throws, because later
        // tests share this state.
        try
        {
            // The expression is "true" only if the page built a composer, background, cube camera
            // and orthographic camera, and a GTAO pass carries the radius 0.6 and 8 samples set
            // above.
            await AssertPageLoads(project, "String(!!(window.app && app.composer && app.scene.background && app.cubeCamera)" +
                " && app.camera.isOrthographicCamera && app.composer.passes.some(p => p.gtaoMaterial?.uniforms.radius.value === 0.6" +
                " && p.gtaoMaterial.defines.SAMPLES === 8))");
        }
        finally
        {
            state.CurrentCameraConfig.CamType = 0;
            state.CurrentProjectConfig.UseNodeServer = false;
        }
    }

    [AvaloniaFact]
    public async Task SceneTab_TwoSettingsChangedTogetherUndoneEach_SameImagePickedAgainStaysCopied_ImageGoneIsTold()
    {
        var project = NewProject("SceneUndo");
        var vm = Get<SceneSetupViewModel>();
        var tab = SceneTab();
        var (aa, turbidity, background) = (tab.FindControl<CheckBox>("webglAA")!, tab.FindControl<NumericUpDown>("turbidity")!, tab.FindControl<ComboBox>("sceneUseBckg")!);
        // Captured so the finally block can restore the shared settings and image path.
        var (aaWas, turbidityWas, backgroundWas, imageWas) = (aa.IsChecked, turbidity.Value, background.SelectedIndex, vm.CurrentSceneConfig.EnvMap.SceneImgBckgPath);
        try
        {
            // Waits past the history window, so the changes made during setup don't join the entry
            // recorded below.
            await Task.Delay(1000);
            // Two settings within the 400 ms of one history entry: each is undone to its own value.
            aa.IsChecked = !aaWas;
            turbidity.Value = turbidityWas + 1;
            // Lets the 400 ms entry close before undoing.
            await Task.Delay(1000);
            vm.UndoCommand.Execute(null);
            Assert.Equal(turbidityWas, turbidity.Value);
            // One undo reverts only the later change; the earlier one keeps its new value until
            // the next undo.
            Assert.Equal(!aaWas, aa.IsChecked);
            vm.UndoCommand.Execute(null);
            Assert.Equal(aaWas, aa.IsChecked);

            // The image in use picked again: the project's copy the page loads stays.
            var image = Png(TempDir(), "sky.png");
            // A screen-map background makes Update Scene copy the image into the project.
            background.SelectedIndex = (int)BckgType.ScreenMap;
            Picker.Next.Enqueue([image]);
            await Click(tab.FindControl<Button>("loadEnvMap")!);
            await Click(tab.FindControl<Button>("updateScene")!);
            var copy = Path.Combine(project.FullPath, "assets/other/sky.png");
            Assert.True(File.Exists(copy));
            // Picking the image already in use again must not remove the project's copy.
            Picker.Next.Enqueue([image]);
            await Click(tab.FindControl<Button>("loadEnvMap")!);
            Assert.True(File.Exists(copy));
            Assert.NotNull(vm.EnvMapImage);

            // The image gone from its folder: Update Scene says so and leaves the program not busy.
            File.Delete(image);
            var texts = await Answering(() => Click(tab.FindControl<Button>("updateScene")!), "Ok");
            Assert.StartsWith("Scene update failed.", texts.Single());
            // The failure path must also clear the busy flag.
            Assert.False(Get<AppState>().IsBusy);
        }
        finally
        {
            (aa.IsChecked, turbidity.Value, background.SelectedIndex) = (aaWas, turbidityWas, backgroundWas);
            vm.CurrentSceneConfig.EnvMap.SceneImgBckgPath = imageWas;
            ((Window)tab.Parent!).Close();
        }
    }
}
