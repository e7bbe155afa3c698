using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Input.Raw;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Avalonia.Xaml.Interactions.DragAndDrop;
using CommunityToolkit.Mvvm.Input;
using AldeZa.Helpers;
using AldeZa.Models;
using AldeZa.Services;
using AldeZa.UserControls;
using AldeZa.ViewModels;
using AldeZa.Views;
using static AldeZa.Tests.TestSupport;

namespace AldeZa.Tests;

/// <summary>The camera, camera views, lights and navigation tabs of the main window.</summary>
public class CameraLightsTests
{
    private static readonly byte[] Png = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");

    /// <summary>
    /// Each call makes its own temp folder, so images with the same name never overwrite one
    /// another.
    /// </summary>
    private static string Image(string name)
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory("img-").FullName, name);
        File.WriteAllBytes(path, Png);
        return path;
    }

    /// <summary>The main window on a new project; with a preview, the page served by Node and loaded.</summary>
    private static async Task<(MainWindow, Project)> OpenMain(string name, bool preview)
    {
        var window = TestSupport.OpenMain();
        // Waits at most 50 × 100 ms = 5 s for the Node check to report an install, then goes on
        // without one rather than failing here.
        for (int i = 0; i < 50 && !Get<ProjectSetupViewModel>().IsNodeInstalled; i++)
            await Task.Delay(100);
        var project = NewProject(name);
        if (preview)
        {
            await UseNpm();
            // Other test runs on this machine serve on the same port: wait a while for it to be free.
            for (int i = 0; i < 240 && await WebViewProvider.WaitForServerAsync("http://localhost:3000/", 1, 0); i++)
                await Task.Delay(500);
            // The server starts only once the port looks free, so the wait below is for this
            // project's server and not another run's.
            await NodeServerManager.StartNodeServerAsync(project.FullPath);
            Assert.True(await WebViewProvider.WaitForServerAsync("http://localhost:3000/", 20, 250));
            Get<ProjectSetupViewModel>().NavigatePreviewCommand.Execute(null);
            // The page counts as loaded once window.app.camData exists; scripts run on app before
            // that would find nothing to move.
            await Page(window, "String(!!window.app?.camData)", v => v == "true");
        }
        return (window, project);
    }

    /// <summary>Polls a script in the preview until its result passes.</summary>
    private static async Task<string> Page(Window window, string script, Func<string, bool> ok)
    {
        var view = window.FindControl<NativeWebView>("WebViewControl")!;
        string value = "";
        // Polls for up to 300 × 200 ms = 60 s. The value starts empty, so a check that accepts ""
        // returns at once without running the script; a null result is read as "".
        for (int i = 0; i < 300 && !ok(value); i++)
        {
            await Task.Delay(200);
            value = await view.InvokeScript(script) ?? "";
        }
        Assert.True(ok(value), script + " gave " + value);
        return value;
    }

    private static T Tab<T>(Window window, string header) where T : Control
    {
        // The window must hold exactly one TabControl. Running the jobs after selecting builds the
        // tab's content before the caller looks for controls in it; the cast throws if the content
        // is of another type.
        var tabs = window.GetVisualDescendants().OfType<TabControl>().Single();
        var item = tabs.Items.OfType<TabItem>().Single(t => (string)t.Header! == header);
        tabs.SelectedItem = item;
        Dispatcher.UIThread.RunJobs();
        return (T)item.Content!;
    }

    /// <summary>
    /// First throws when nothing matches; with two matches, the first in logical order wins.
    /// </summary>
    private static Button Named(Control root, string content) =>
        root.GetLogicalDescendants().OfType<Button>().First(b => b.Name == content || b.Content as string == content);

    /// <summary>Runs the button's command as a click does; a message box on the way fails the test.</summary>
    private static Task Press(Button button, params string[] answers) => Answering(async () =>
    {
        // A disabled button, or a command that refuses its parameter, fails here with its name in
        // the message instead of being pressed anyway.
        Assert.True(button.IsEffectivelyEnabled && button.Command!.CanExecute(button.CommandParameter), button.Name ?? button.Content as string);
        // Async commands are awaited, so the asserts after Press see the finished work and not
        // work that has only started.
        if (button.Command is IAsyncRelayCommand command) await command.ExecuteAsync(button.CommandParameter);
        else button.Command.Execute(button.CommandParameter);
    }, answers);

    [AvaloniaFact]
    public async Task Camera_FourTypesWritten_AndPositionAndTargetFromThePreview()
    {
        var (window, project) = await OpenMain("Cam", true);
        try
        {
            var view = Tab<CameraSettings>(window, "Camera");
            var config = Get<CameraViewModel>().CurrentCameraConfig;
            // The camera is moved in the page first, so the button has to read these numbers back
            // from the preview.
            await window.FindControl<NativeWebView>("WebViewControl")!.InvokeScript("app.moveCamera([2,3,4],[0.5,0,-1])");
            await Press(Named(view, "camDataFromBrowser"));
            Assert.Equal((2, 3, 4, 0.5, 0, -1), (config.CamPosX, config.CamPosY, config.CamPosZ, config.CamTargetPosX, config.CamTargetPosY, config.CamTargetPosZ));

            var type = view.FindControl<ComboBox>("camType")!;
            // Type 1 comes last, so the check after the loop sees that leaving type 4 took its
            // effect calls out of MainApp.js again.
            foreach (var (index, camera, main) in new[]
            {
                (2, "new OrthographicCamera(", "createCamera(this.camAspect, this.container)[0]"),
                (3, "cameraOrtho = new OrthographicCamera(", "this.cameraOrtho = cameraOrtho"),
                (4, "new AnaglyphEffect( renderer )", "this.effect.render(this.scene, this.camera);"),
                (1, "new PerspectiveCamera( 50,", "this.renderer.render(this.scene, this.camera);"),
            })
            {
                type.SelectedIndex = index;
                await Press(Named(view, "updateSceneCamera"));
                Assert.Contains(camera, Read(project, "js/App/camera.js"));
                // Some types name the variable cameraPerspective; the replace lets one assertion
                // cover both names.
                Assert.Contains("camera.position.set( 2, 3, 4 );", Read(project, "js/App/camera.js").Replace("cameraPerspective", "camera"));
                Assert.Contains(main, Read(project, "js/MainApp.js"));
                Assert.Contains("new Vector3( 0.5, 0, -1 )", Read(project, "js/MainApp.js"));
                await AssertModulesParse(project, "js/App/camera.js", "js/MainApp.js");
            }
            Assert.DoesNotContain("this.effect.", Read(project, "js/MainApp.js"));

            // A custom frustum is the size high and the size times the aspect wide.
            type.SelectedIndex = 2;
            view.FindControl<CheckBox>("camUseCustomFrustum")!.IsChecked = true;
            view.FindControl<NumericUpDown>("camOrtoCustomFrustum")!.Value = 10;
            await Press(Named(view, "updateSceneCamera"));
            Assert.Contains("new OrthographicCamera( 10 * camAspect / - 2, 10 * camAspect / 2, 10 / 2, 10 / - 2,", Read(project, "js/App/camera.js"));
            view.FindControl<CheckBox>("camUseAspect")!.IsChecked = true;
            view.FindControl<NumericUpDown>("camCustomAspect")!.Value = 2;
            await Press(Named(view, "updateSceneCamera"));
            // With a custom aspect of 2 and size 10, the bounds are written as plain numbers: 10 ×
            // 2 / 2 = 10 each way across, 10 / 2 = 5 each way up.
            Assert.Contains("new OrthographicCamera( -10, 10, 5, -5,", Read(project, "js/App/camera.js"));
            await AssertModulesParse(project, "js/App/camera.js");
        }
        finally
        {
            // The camera config outlives the window, so it goes back to type 1 with no custom
            // frustum or aspect for later tests.
            var camera = Get<CameraViewModel>().CurrentCameraConfig;
            (camera.CamType, camera.CamUseCustomFrustum, camera.CamOrtoCustomFrustum, camera.CamUseAspect, camera.CamCustomAspect) = (1, false, 1, false, 1);
            await Close(window);
        }
    }

    [AvaloniaFact]
    public async Task CameraViews_SavedRenamedReorderedRemoved_SpritesConnectionAndTooltipWritten()
    {
        var (window, project) = await OpenMain("Views", true);
        var state = Get<AppState>();
        var texture = new AssignedTexture { Name = "Seat", Features = { NiceName = "Seat colours" } };
        var vm = Get<CameraPointsViewModel>();
        var config = vm.CurrentCamPoiConfig;
        // Cleared first so the three views added below sit at indexes 0, 1 and 2.
        config.AllTweens.Clear();
        config.AllConnectors.Clear();
        try
        {
            var view = Tab<CameraPoints>(window, "Camera Views");
            var web = window.FindControl<NativeWebView>("WebViewControl")!;
            foreach (var pos in new[] { "[3,2,1],[0,0,0]", "[0,2,5],[0,1,0]", "[1,1,1],[0,0,0]" })
            {
                await web.InvokeScript($"app.moveCamera({pos})");
                await Press(Named(view, "fillProjectData"));
            }
            // Names end in six random hex digits, so only their pattern can be checked.
            Assert.All(config.AllTweens, t => Assert.Matches("^CameraView_[0-9a-f]{6}$", t.Name));
            Assert.Equal("Pos:3,2,1", config.AllTweens[0].TweenIoData.Position);
            var (first, second, third) = (config.AllTweens[0], config.AllTweens[1], config.AllTweens[2]);

            var list = view.FindControl<ListBox>("StoredTweenPoints")!;
            Dispatcher.UIThread.RunJobs();
            Control Item(CameraPoint p) => list.ContainerFromItem(p)!;
            (first.Name, second.Name) = ("Front", "Top");
            // The last button of an item removes it; the third view goes, leaving the two renamed
            // ones.
            await Press(Item(third).GetVisualDescendants().OfType<Button>().Last());
            Assert.Equal(["Front", "Top"], config.AllTweens.Select(t => t.Name));

            // Drag "Top" onto "Front": the drop puts it first (the behaviours still hand over a DataObject).
#pragma warning disable CS0618
            var data = new DataObject();
            // The drop behaviour finds the dragged item only under its own DataFormat key.
            data.Set(ContextDropBehaviorBase.DataFormat, second);
            // DragDrop takes window coordinates, so a point just inside the first item is
            // translated into them.
            var at = Item(first).TranslatePoint(new Point(4, 4), window)!.Value;
            window.DragDrop(at, RawDragEventType.DragEnter, data, DragDropEffects.Move);
            window.DragDrop(at, RawDragEventType.Drop, data, DragDropEffects.Move);
#pragma warning restore CS0618
            Assert.Equal(["Top", "Front"], config.AllTweens.Select(t => t.Name));

            // The first button of an item opens the tooltip editor as a window owned by the main
            // one.
            await Press(Item(first).GetVisualDescendants().OfType<Button>().First());
            var editor = window.OwnedWindows.OfType<TooltipEditorWindow>().Single();
            editor.FindControl<TextBox>("TooltipBox")!.Text = "The chair's front";
            ((TooltipEditorViewModel)editor.DataContext!).SaveCommand.Execute(null);
            Assert.Equal("The chair's front", first.Tooltip);

            // A texture group joined to "Front", shown in the menu of the page.
            texture.Textures.Add(new TextureItem { Path = Image("seat.png") });
            state.CurrentModelState.AllTextures.Add(texture);
            view.FindControl<CheckBox>("useAdvConnCB")!.IsChecked = true;
            view.FindControl<ComboBox>("texturesCb")!.SelectedItem = texture;
            view.FindControl<ComboBox>("camPointsCb")!.SelectedItem = first;
            await Press(Named(view, "connectorBtn"));
            Assert.Equal(["Seat colours", "Front"], config.AllConnectors.Single().Children);
            // Joining the same texture group and view a second time is refused with a message
            // saying it is already there.
            Assert.Contains("already", (await Answering(() => vm.AddAdvConnectionCommand.ExecuteAsync(null), "Ok")).Single());

            view.FindControl<NumericUpDown>("overlayColorMultiply")!.Value = 2.5m;
            var writtenBeforeReload = false;
            // RequestReload must come after sprites.js is written, or the page would reload the
            // old file.
            Action reload = () => writtenBeforeReload = Read(project, "js/App/sprites.js").Contains("'Front'");
            vm.RequestReload += reload;
            await Press(Named(view, "UpdateCameraPoints"));
            vm.RequestReload -= reload;
            Assert.True(writtenBeforeReload);
            var sprites = Read(project, "js/App/sprites.js");
            // The sprites follow the list order left by the drag: Top before Front.
            Assert.True(sprites.IndexOf("'Top'") < sprites.IndexOf("'Front'"));
            // The tooltip's apostrophe is escaped for the JavaScript string, and Front, second in
            // the list, gets the second sprite image.
            Assert.Contains(@"'The chair\'s front', 'Front', 'spriteImg_2.png'", sprites);
            Assert.True(File.Exists(Path.Combine(project.FullPath, "images", "spriteImg_1.png")));
            Assert.True(File.Exists(Path.Combine(project.FullPath, "images", "spriteImg_2.png")));
            Assert.Contains("class TweenClass {", Read(project, "js/App/TweenClass.js"));
            Assert.Contains("new TweenClass(this.camera", Read(project, "js/MainApp.js"));
            Assert.Contains("const emissiveIntensity = 2.5;", Read(project, "js/App/Raycaster.js"));
            var html = Read(project, "index.html");
            Assert.Contains("value=\"Top\" onClick=\"app.moveCamera([0,2,5],[0,1,0]);\"", html);
            Assert.Contains("data-moveCamera=\"true\" onClick=\"app.moveCamera([3,2,1],[0,0,0]);\"", html);
            await AssertModulesParse(project, "js/App/sprites.js", "js/App/TweenClass.js", "js/App/Raycaster.js", "js/MainApp.js");

            // In the page, "Top" from "Front" turns the camera to Top's target too, though only its y differs.
            await Page(window, "String(!!window.app?.tweenClass)", v => v == "true");
            await web.InvokeScript("app.controls.target.set(0, 0, 0); app.camera.position.set(3, 2, 1); app.moveCamera([0,2,5],[0,1,0])");
            // Rounded because the tween's end values need not be whole numbers.
            await Page(window, "app.controls.target.toArray().map(Math.round).join()", v => v == "0,1,0");

            // One loaded image for all sprites: copied into images/, a replaced or removed one deleted.
            view.FindControl<CheckBox>("spriteAutoGenImages")!.IsChecked = false;
            var (a, b) = (Image("a.png"), Image("b.png"));
            Picker.Next.Enqueue([a]);
            await Press(Named(view, "tweenImg"));
            Assert.NotNull(vm.TweenBackgroundImage);
            await Press(Named(view, "UpdateCameraPoints"));
            Assert.Contains("load('images/a.png')", Read(project, "js/App/sprites.js"));
            Picker.Next.Enqueue([b]);
            await Press(Named(view, "tweenImg"));
            // Picking b deletes the copy of a from images/, not only the reference to it.
            Assert.False(File.Exists(Path.Combine(project.FullPath, "images", "a.png")));
            await Press(Named(view, "UpdateCameraPoints"));
            await Press(Named(view, "removeSpriteImg"));
            Assert.False(File.Exists(Path.Combine(project.FullPath, "images", "b.png")));
        }
        finally
        {
            state.CurrentModelState.AllTextures.Remove(texture);
            config.TweenImage.SpriteAutoGenImages = true;
            config.AdvConnectionData.UseAdvConn = false;
            config.AllTweens.Clear();
            config.AllConnectors.Clear();
            // The update wrote menu entries and MainApp imports into the shared state; they are
            // removed so later tests start without them.
            state.CurrentProjectConfig.MenuItems.Remove("Camera Views");
            state.CurrentProjectConfig.MenuItems.ClearCategory("TextureGroups");
            state.AllMainAppImports.Remove("Sprites");
            state.AllMainAppImports.Remove("Tweens");
            await Close(window);
        }
    }

    [AvaloniaFact]
    public async Task Lights_SpotAndPointFromTheEditor_GizmoPositionFromThePreview_CancelRestores()
    {
        var (window, project) = await OpenMain("Lit", true);
        var lights = Get<LightsViewModel>().CurrentLightsConfig.AllLights;
        // Cleared so the two stored lights become lights[0] and lights[1].
        lights.Clear();
        var editorVm = Get<LightsControlViewModel>();
        try
        {
            var view = Tab<UserControls.Lights>(window, "Lights");
            async Task<LightsControl> Add(string type)
            {
                view.FindControl<ComboBox>("lightType")!.SelectedItem = type;
                await Press(Named(view, "addLight"));
                // Adding opens the editor window, and HostWindow is the way back to it.
                return (LightsControl)editorVm.HostWindow!;
            }
            var editor = await Add("Spot Light");
            editor.FindControl<NumericUpDown>("spotIntensity")!.Value = 3;
            editor.FindControl<NumericUpDown>("spotAngle")!.Value = 0.5m;
            var map = Image("mask.png");
            Picker.Next.Enqueue([map]);
            await Press(Named(editor, "Load Light Image"));
            Assert.NotNull(editor.FindControl<Image>("spotImgPath")!.Source);
            await Press(Named(editor, "Store Light"));
            editor = await Add("Point Light");
            editor.FindControl<NumericUpDown>("pointDistance")!.Value = 7;
            await Press(Named(editor, "Store Light"));
            var (spot, point) = ((SpotLight)lights[0], (PointLight)lights[1]);
            // The light keeps the picked file's own path; the copy in assets/other is what
            // lights.js loads.
            Assert.Equal((3, 0.5, map, 7), (spot.SpotIntensity, spot.SpotAngle, spot.SpotImgPath.Path, point.PointDistance));

            var list = view.FindControl<ListBox>("allLights")!;
            Dispatcher.UIThread.RunJobs();
            await Press(Named(list.ContainerFromItem(point)!, "Duplicate"));
            Assert.Equal(point.Name + "_Duplicate", lights[2].Name);
            // The clean name becomes a const in lights.js, so a duplicate with the same one would
            // declare it twice.
            Assert.NotEqual(point.CleanLightName, lights[2].CleanLightName);
            // The new item's container must be built before ContainerFromItem can find it.
            Dispatcher.UIThread.RunJobs();
            await Press(Named(list.ContainerFromItem(lights[2])!, "Remove"));
            Assert.Equal([spot, point], lights);

            await Press(Named(view, "updateSceneLights"));
            var js = Read(project, "js/App/lights.js");
            Assert.Contains($"const {spot.CleanLightName} = new SpotLight( 0xFFFFFF, 3,", js);
            Assert.Contains($"const {point.CleanLightName} = new PointLight(", js);
            Assert.Contains("loadAsync( 'assets/other/mask.png' )", js);
            Assert.True(File.Exists(Path.Combine(project.FullPath, "assets", "other", "mask.png")));
            Assert.Contains("import { createLights } from './App/lights.js';", Read(project, "js/MainApp.js"));
            await AssertModulesParse(project, "js/App/lights.js", "js/MainApp.js");

            // Edit the spot: move it with the gizmo in the preview, then "Write Data".
            await Press(Named(list.ContainerFromItem(spot)!, "Edit"));
            editor = (LightsControl)editorVm.HostWindow!;
            await Press(Named(editor, "addGizmoControl"));
            await AssertModulesParse(project, "js/MainApp.js");
            // The script returns '' until the light and the gizmo are both in the scene, so Page
            // keeps polling. It maps the projected position from −1..1 to page pixels: x = 0 gives
            // the middle of the canvas, and y is flipped because screen y grows downward.
            var xy = await Page(window, $$"""
                (() => { const o = app.scene.getObjectByName('{{spot.CleanLightName}}');
                  if (!o || !app.scene.children.some(c => c.isTransformControlsRoot)) return '';
                  const v = o.position.clone().project(app.camera), r = app.renderer.domElement.getBoundingClientRect();
                  return (r.left + (v.x + 1) / 2 * r.width) + ',' + (r.top + (1 - v.y) / 2 * r.height); })()
                """, v => v.Contains(','));
            var web = window.FindControl<NativeWebView>("WebViewControl")!;
            // The page coordinates are taken as points inside the web view and translated into
            // window coordinates.
            var at = web.TranslatePoint(new Point(double.Parse(xy.Split(',')[0]), double.Parse(xy.Split(',')[1])), window)!.Value;
            window.MouseMove(at);
            window.MouseDown(at, MouseButton.Left);
            // Four moves of (15, −10), 50 ms apart, end on (60, −40), where the button is
            // released.
            for (int i = 1; i <= 4; i++) { await Task.Delay(50); window.MouseMove(at + new Point(15 * i, -10 * i)); }
            window.MouseUp(at + new Point(60, -40), MouseButton.Left);
            // The page writes the new position into AllIOData after the drag, and the editor's
            // button reads it from there.
            var data = await Page(window, "document.getElementById('AllIOData').innerText", v => v.StartsWith("Pos:"));
            await Press(Named(editor, "writeLightPosition"));
            Assert.NotEqual(0, spot.Position.X);
            // Invariant formatting makes the decimal points match the page's data under any
            // culture.
            Assert.StartsWith(FormattableString.Invariant($"Pos:{spot.Position.X},{spot.Position.Y},{spot.Position.Z}@@"), data);
            await Press(Named(editor, "Store Light"));
            // The gizmo leaves MainApp.js some time after Store Light returns; up to 50 × 50 ms =
            // 2.5 s is allowed.
            for (int i = 0; i < 50 && Read(project, "js/MainApp.js").Contains("TransformControls"); i++)
                await Task.Delay(50);
            Assert.DoesNotContain("TransformControls", Read(project, "js/MainApp.js"));

            // Cancel on an edit puts the light back as it was.
            await Press(Named(list.ContainerFromItem(spot)!, "Edit"));
            editor = (LightsControl)editorVm.HostWindow!;
            editor.FindControl<NumericUpDown>("spotIntensity")!.Value = 9;
            // Edits reach the light at once, so only Cancel can bring back the stored values.
            Assert.Equal(9, spot.SpotIntensity);
            Picker.Next.Enqueue([Image("other.png")]);
            await Press(Named(editor, "Load Light Image"));
            await Press(Named(editor, "Cancel"));
            Assert.Equal(3, ((SpotLight)lights[0]).SpotIntensity);
            // Cancel puts back the same light, with the same Id, at its place in the list.
            Assert.Equal(spot.Id, lights[0].Id);
            // Its map stays, in the project too, where lights.js loads it.
            Assert.Equal(map, ((SpotLight)lights[0]).SpotImgPath.Path);
            Assert.True(File.Exists(Path.Combine(project.FullPath, "assets", "other", "mask.png")));

            // A new light offers no gizmo (it is not in lights.js yet); Cancel adds nothing.
            editor = await Add("Point Light");
            Assert.False(Named(editor, "addGizmoControl").IsVisible);
            await Press(Named(editor, "Cancel"));
            Assert.Equal(2, lights.Count);
        }
        finally
        {
            lights.Clear();
            Get<AppState>().CurrentProjectConfig.MenuItems.Remove("Lights");
            await Close(window);
        }
    }

    [AvaloniaFact]
    public async Task Navigation_OrbitTrackballArcballWritten_DragControlsOnAndOff()
    {
        var (window, project) = await OpenMain("Nav", false);
        try
        {
            var view = Tab<OrbitControls>(window, "Navigation");
            var type = view.FindControl<ComboBox>("controlType")!;
            foreach (var (name, setting, value, expect) in new[]
            {
                ("Orbit Controls", "orbitAutoRotateSpeed", 3.5m, "controls.autoRotateSpeed = 3.5;"),
                ("TrackBall Controls", "trackballPanSpeed", 0.7m, "controls.panSpeed = 0.7;"),
                ("Arcball Controls", "arcballFocusAnimationTime", 900m, "controls.activateGizmos( true );\ncontrols.setGizmosVisible( false );"),
            })
            {
                // Gizmo visibility is turned off on every round so the arcball round writes
                // setGizmosVisible( false ).
                view.FindControl<CheckBox>("arcballSetGizmosVisible")!.IsChecked = false;
                type.SelectedItem = name;
                Dispatcher.UIThread.RunJobs();
                Assert.True(view.FindControl<NumericUpDown>(setting)!.IsEffectivelyVisible);
                view.FindControl<NumericUpDown>(setting)!.Value = value;
                await Press(Named(view, "updateControls"));
                var js = Read(project, "js/App/controls.js");
                // "TrackBall Controls" gives TrackballControls, the three.js class and module
                // name.
                var cls = name.Replace(" Controls", "").Replace("TrackBall", "Trackball") + "Controls";
                Assert.Contains($"const controls = new {cls}(", js);
                Assert.Contains($"import {{ {cls} }} from 'three/addons/controls/{cls}.js';", js);
                Assert.Contains(expect, js);
                await AssertModulesParse(project, "js/App/controls.js", "js/MainApp.js");
            }

            var drag = view.FindControl<CheckBox>("addDragControls")!;
            foreach (var on in new[] { true, false })
            {
                drag.IsChecked = on;
                // Ticking the box writes the files by itself, with no button; MainApp.js gets up
                // to 50 × 50 ms = 2.5 s to follow.
                for (int i = 0; i < 50 && Read(project, "js/MainApp.js").Contains("this.dragControls = createDragControls") != on; i++)
                    await Task.Delay(50);
                Assert.Equal(on, Read(project, "js/App/controls.js").Contains("new DragControls( objects, camera, renderer.domElement )"));
                Assert.Equal(on, Read(project, "js/MainApp.js").Contains("this.dragControls = createDragControls"));
                await AssertModulesParse(project, "js/App/controls.js", "js/MainApp.js");
            }
        }
        finally
        {
            await Close(window);
        }
    }

    [AvaloniaFact]
    public async Task LoadedProject_ReachesTheNavigationTabAndTheCameraViewsTextureList()
    {
        var (window, project) = await OpenMain("NavLoad", false);
        var state = Get<AppState>();
        var vm = Get<OrbitControlsViewModel>();
        var file = Path.Combine(project.FullPath, "NavLoad.3proj");
        var own = state.CurrentNav;
        // The saved project differs from the current state so that loading it must change the
        // view; the state's own navigation is put back before the load.
        state.CurrentNav = new Navigation { SelectedControlType = "TrackBall Controls", UseDragControls = true };
        ProjectPersistence.SaveProject(state, file);
        state.CurrentNav = own;
        // Set to Orbit so that TrackBall read afterwards can only come from the loaded file.
        vm.SelectedControlType = "Orbit Controls";
        try
        {
            // The tab is built before the load, so its combo box has to pick up the loaded texture
            // list: the same collection, not a copy.
            var textures = Tab<CameraPoints>(window, "Camera Views").FindControl<ComboBox>("texturesCb")!;
            await Get<ProjectSetupViewModel>().LoadProjectInternalAsync(file);
            Dispatcher.UIThread.RunJobs();
            Assert.Same(state.CurrentModelState.AllTextures, textures.ItemsSource);
            var view = Tab<OrbitControls>(window, "Navigation");
            Assert.Equal("TrackBall Controls", view.FindControl<ComboBox>("controlType")!.SelectedItem);
            Assert.True(view.FindControl<CheckBox>("addDragControls")!.IsChecked);
            Assert.True(view.FindControl<NumericUpDown>("trackballPanSpeed")!.IsEffectivelyVisible);
            Assert.False(view.FindControl<NumericUpDown>("orbitRotateSpeed")!.IsEffectivelyVisible);
        }
        finally
        {
            vm.AddDragControls = false;
            vm.SelectedControlType = "Orbit Controls";
            await Close(window);
        }
    }

    [AvaloniaFact]
    public async Task CameraViewsAndCamerasMenus_FollowTheirIncludeSwitches_OnTheNextMenuWrite()
    {
        var project = NewProject("Menu");
        var state = Get<AppState>();
        var menu = state.CurrentProjectConfig.MenuItems;
        state.CurrentCamPoiConfig.AllTweens.Add(new CameraPoint { Name = "Front", TweenIoData = { Position = "Pos:1,2,3", Target = "Targ:0,0,0" } });
        // A Cameras entry is added by hand so there is a cameras panel to hide.
        menu.AddOrUpdate("Cameras", true, "", "", "<input type=\"button\" value=\"Cam1\">");
        try
        {
            await Get<ICamPoiCreator>().UpdateCameraPointsAsync();
            Assert.Contains("class=\"accPanel\" id=\"cameraviews\"", Read(project, "index.html"));
            (state.CurrentProjectConfig.IncCameraPoints, state.CurrentProjectConfig.IncSceneCameras) = (false, false);
            // The include switches take effect only when the menu is written again.
            await Get<IHtmlCreator>().SetMainMenu();
            var html = Read(project, "index.html");
            Assert.Contains("style=\"display: none;\" class=\"accPanel\" id=\"cameraviews\"", html);
            Assert.Contains("style=\"display: none;\" class=\"accPanel\" id=\"cameras\"", html);
        }
        finally
        {
            (state.CurrentProjectConfig.IncCameraPoints, state.CurrentProjectConfig.IncSceneCameras) = (true, true);
            state.CurrentCamPoiConfig.AllTweens.Clear();
            menu.Remove("Cameras");
            menu.Remove("Camera Views");
            state.AllMainAppImports.Remove("Sprites");
            state.AllMainAppImports.Remove("Tweens");
        }
    }

    [AvaloniaFact]
    public async Task EmptyPreviewData_ChangesNothing_AndCameraViewsAreRefusedWithTheStereoEffect()
    {
        var project = NewProject("Refused");
        var (camera, views) = (Get<CameraViewModel>(), Get<CameraPointsViewModel>());
        var (cameraData, viewsData) = (camera.RequestCamIOData, views.RequestCamIOData);
        camera.RequestCamIOData = () => Task.FromResult("");
        views.RequestCamIOData = () => Task.FromResult<string?>("");
        var config = camera.CurrentCameraConfig;
        var (x, count) = (config.CamPosX, views.CurrentCamPoiConfig.AllTweens.Count);
        try
        {
            Assert.StartsWith("Data list is empty", (await Answering(() => camera.CamDataFromBrowserCommand.ExecuteAsync(null), "Ok")).Single());
            Assert.StartsWith("Data list is empty", (await Answering(() => views.FillProjectDataCommand.ExecuteAsync(null), "Ok")).Single());
            // Neither the camera position nor the list of views changed.
            Assert.Equal((x, count), (config.CamPosX, views.CurrentCamPoiConfig.AllTweens.Count));

            (config.CamType, config.Cam3dEffType) = (4, 3);
            // Type 4 with effect type 3 blocks the camera views update before anything is written.
            var sprites = Read(project, "js/App/sprites.js");
            Assert.Equal("Please change 3d effect type of your camera.",
                (await Answering(() => views.UpdateCameraPointsCommand.ExecuteAsync(null), "Ok")).Single());
            Assert.Equal(sprites, Read(project, "js/App/sprites.js"));
        }
        finally
        {
            (config.CamType, config.Cam3dEffType) = (0, 0);
            (camera.RequestCamIOData, views.RequestCamIOData) = (cameraData, viewsData);
        }
    }

    [AvaloniaFact]
    public async Task CameraAndCameraViews_ValuesChangedTogetherUndoneOneByOne_ShortDataAndAMissingSpriteImageReported()
    {
        NewProject("Together");
        var state = Get<AppState>();
        var (camera, views) = (Get<CameraViewModel>(), Get<CameraPointsViewModel>());
        var (cameraData, viewsData) = (camera.RequestCamIOData, views.RequestCamIOData);
        var config = camera.CurrentCameraConfig;
        var (meta, image) = (views.CurrentCamPoiConfig.TweenMeta, views.CurrentCamPoiConfig.TweenImage);
        var (autoImages, spritePath) = (image.SpriteAutoGenImages, image.TweenBckgPath);
        double[] Axes() => [config.CamPosX, config.CamPosY, config.CamPosZ, config.CamTargetPosX, config.CamTargetPosY, config.CamTargetPosZ];
        // Runs for about 25 × 20 ms = 0.5 s, longer than the 400 ms that joins changes into one
        // history entry, so each step is recorded before any undo.
        static async Task Settle() { for (int i = 0; i < 25; i++) { Dispatcher.UIThread.RunJobs(); await Task.Delay(20); } }
        try
        {
            // The six axes from the preview are six entries of the camera's history.
            var before = Axes();
            // Every axis moves by one, so each of the six is a change.
            var after = before.Select(v => v + 1).ToArray();
            camera.RequestCamIOData = () => Task.FromResult(FormattableString.Invariant($"Pos:{after[0]},{after[1]},{after[2]}@@Rot:0,0,0@@Targ:{after[3]},{after[4]},{after[5]}"));
            await camera.CamDataFromBrowserCommand.ExecuteAsync(null);
            Assert.Equal(after, Axes());
            await Settle();
            // One undo per axis: exactly six bring back all the values.
            for (int i = 0; i < 6; i++) camera.UndoCommand.Execute(null);
            Assert.Equal(before, Axes());
            for (int i = 0; i < 6; i++) camera.RedoCommand.Execute(null);
            Assert.Equal(after, Axes());

            // Two settings of the camera views changed together: two entries.
            var (duration, size) = (meta.TweenDuration, meta.TweenSpriteSize);
            // Both are set before any settle, yet each gets its own entry because they are
            // different settings.
            meta.TweenDuration = duration + 500;
            meta.TweenSpriteSize = size + 0.5;
            await Settle();
            views.UndoCommand.Execute(null);
            Assert.Equal((duration + 500, size), (meta.TweenDuration, meta.TweenSpriteSize));
            views.UndoCommand.Execute(null);
            Assert.Equal((duration, size), (meta.TweenDuration, meta.TweenSpriteSize));

            // Data without its three parts (position, rotation, target) is refused as no data.
            camera.RequestCamIOData = () => Task.FromResult("Pos:1,2,3@@Targ:0,0,0");
            views.RequestCamIOData = () => Task.FromResult<string?>("Pos:1,2,3@@Targ:0,0,0");
            var count = views.CurrentCamPoiConfig.AllTweens.Count;
            Assert.StartsWith("Data list is empty", (await Answering(() => camera.CamDataFromBrowserCommand.ExecuteAsync(null), "Ok")).Single());
            Assert.StartsWith("Data list is empty", (await Answering(() => views.FillProjectDataCommand.ExecuteAsync(null), "Ok")).Single());
            // The refused data left the camera where the previous step put it.
            Assert.Equal(after, Axes());
            Assert.Equal(count, views.CurrentCamPoiConfig.AllTweens.Count);

            // A sprite image moved away after it was picked: the update says so and ends busy.
            var sprite = Image("gone.png");
            views.CurrentCamPoiConfig.AllTweens.Add(new CameraPoint { Name = "Front", TweenIoData = { Position = "Pos:1,2,3", Target = "Targ:0,0,0" } });
            (image.SpriteAutoGenImages, image.TweenBckgPath) = (false, sprite);
            // Deleting after picking leaves the path set but the file gone when the update runs.
            File.Delete(sprite);
            Assert.StartsWith("Cannot update the camera views.", (await Answering(() => views.UpdateCameraPointsCommand.ExecuteAsync(null), "Ok")).Single());
            // The failure still clears the busy flag.
            Assert.False(state.IsBusy);
        }
        finally
        {
            (camera.RequestCamIOData, views.RequestCamIOData) = (cameraData, viewsData);
            (image.SpriteAutoGenImages, image.TweenBckgPath) = (autoImages, spritePath);
            views.CurrentCamPoiConfig.AllTweens.Clear();
            state.CurrentProjectConfig.MenuItems.Remove("Camera Views");
            state.AllMainAppImports.Remove("Sprites");
            state.AllMainAppImports.Remove("Tweens");
        }
    }

    [AvaloniaFact]
    public async Task Navigation_UndoFromTheEditMenu_TwoSettingsChangedTogether_AndTheControlTypeWithItsPanel()
    {
        var (window, _) = await OpenMain("NavUndo", false);
        var view = Tab<OrbitControls>(window, "Navigation");
        var main = Get<MainWindowViewModel>();
        var type = view.FindControl<ComboBox>("controlType")!;
        var (pan, zoom) = (view.FindControl<CheckBox>("orbitEnablePan")!, view.FindControl<NumericUpDown>("orbitZoomSpeed")!);
        var (panWas, zoomWas) = (pan.IsChecked, zoom.Value);
        try
        {
            type.SelectedItem = "Orbit Controls";
            // A second between changes keeps them in separate history entries, well past the 400
            // ms window.
            await Task.Delay(1000);
            // Two settings within the 400 ms of one history entry: each is undone to its own value.
            pan.IsChecked = !panWas;
            zoom.Value = zoomWas + 1;
            await Task.Delay(1000);
            type.SelectedItem = "TrackBall Controls";
            await Task.Delay(1000);

            // The undone control type shows its panel again.
            main.UndoCommand.Execute(null);
            // Undo runs last-first: the control type, then the zoom, then the pan.
            Dispatcher.UIThread.RunJobs();
            Assert.Equal("Orbit Controls", type.SelectedItem);
            Assert.True(zoom.IsEffectivelyVisible);
            Assert.False(view.FindControl<NumericUpDown>("trackballPanSpeed")!.IsEffectivelyVisible);
            main.UndoCommand.Execute(null);
            Assert.Equal(zoomWas, zoom.Value);
            Assert.Equal(!panWas, pan.IsChecked);
            main.UndoCommand.Execute(null);
            Assert.Equal(panWas, pan.IsChecked);
        }
        finally
        {
            (pan.IsChecked, zoom.Value) = (panWas, zoomWas);
            type.SelectedItem = "Orbit Controls";
            await Close(window);
        }
    }
}
