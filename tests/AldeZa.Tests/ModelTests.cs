using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using AldeZa.Helpers;
using AldeZa.Models;
using AldeZa.Services;
using AldeZa.UserControls;
using AldeZa.ViewModels;
using AldeZa.Views;
using static AldeZa.Tests.TestSupport;

namespace AldeZa.Tests;

/// <summary>The Model tab of the main window: model, object setup, texture groups, replacements, upload.</summary>
public class ModelTests
{
    private static ModelMaterialsViewModel Vm => Get<ModelMaterialsViewModel>();

    /// <summary>
    /// Finds the tab by its "Model" header, not a fixed index, so reordered tabs still work; with
    /// no such header FindIndex gives -1.
    /// </summary>
    private static (MainWindow Window, ModelMaterials View) OpenModelTab()
    {
        var window = OpenMain();
        var tabs = window.GetVisualDescendants().OfType<TabControl>().Single().Items.OfType<TabItem>().ToList();
        Get<MainWindowViewModel>().SelectedTabIndex = tabs.FindIndex(t => (string)t.Header! == "Model");
        // Runs pending UI work so the selected tab's content exists before ModelMaterials is
        // looked up; Single throws unless exactly one is found.
        Dispatcher.UIThread.RunJobs();
        return (window, window.GetVisualDescendants().OfType<ModelMaterials>().Single());
    }

    /// <summary>Runs the UI for a while; the default outlasts the 400 ms that join edits into one history entry.</summary>
    private static async Task Settle(int ms = 500)
    {
        // Runs ms / 20 rounds of about 20 ms each: the default 500 gives 25 rounds, Settle(100)
        // gives 5, and anything under 20 runs none.
        for (int i = 0; i < ms / 20; i++) { Dispatcher.UIThread.RunJobs(); await Task.Delay(20); }
    }

    private static Button ItemButton(Control view, string list, string content) =>
        view.FindControl<ListBox>(list)!.GetVisualDescendants().OfType<Button>().First(b => (string?)b.Content == content);

    /// <summary>
    /// A null text becomes "" so whole arrays can be compared; the order is the visual tree's
    /// order.
    /// </summary>
    private static string[] Texts(Control control) => control.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text ?? "").ToArray();

    private static string CopyOf(string file, string name)
    {
        var path = Path.Combine(Path.GetDirectoryName(file)!, name);
        // Overwrites an earlier copy, so the same image can sit under several distinct paths in
        // one folder.
        File.Copy(file, path, true);
        return path;
    }

    /// <summary>Picks the file with the tab's Load Model button and waits for the tree.</summary>
    private static async Task Load(ModelMaterials view, string path)
    {
        // The answer is queued before the click because the command takes the next queued pick
        // when it opens the picker.
        Picker.Next.Enqueue([path]);
        // Not awaited: the command keeps running while Until polls.
        _ = Click(view, "loadModel");
        // Checks the root's name as well as the path, so the wait lasts until the tree is built
        // too; the root is named after the file, e.g. "tri" for tri.gltf.
        await Until(() => Vm.CurrentModel.Path == path && Vm.SceneRoots.FirstOrDefault()?.Name == Path.GetFileNameWithoutExtension(path));
        await Settle(100);
    }

    /// <summary>Clicks a button that opens a dialog window, acts in it and waits until the command ends.</summary>
    private static async Task InDialog<TWindow>(Button opener, Func<TWindow, Task> act) where TWindow : Window
    {
        // The command waits on the dialog, so it is awaited only after act has finished; awaiting
        // it first would never end.
        var clicked = Click(opener);
        TWindow? dialog = null;
        // The dialog is looked up among the main window's owned windows; the loop ends only once
        // one is found, so dialog is set after it.
        await Until(() => (dialog = App.MainWindow!.OwnedWindows.OfType<TWindow>().FirstOrDefault()) != null);
        await act(dialog!);
        await clicked;
    }

    /// <summary>Runs the script in the preview until it returns the expected text.</summary>
    private static async Task PageSays(NativeWebView web, string script, string expected)
    {
        string? result = null;
        var deadline = DateTime.UtcNow.AddSeconds(60);
        // Tries again every 200 ms for up to 60 s; result starts as null, so the script runs at
        // least once.
        while (result != expected && DateTime.UtcNow < deadline)
        {
            result = await web.InvokeScript(script);
            await Task.Delay(200);
        }
        // On timeout this reports the last text the page gave.
        Assert.Equal(expected, result);
    }

    [AvaloniaFact]
    public async Task LoadModel_GltfAndObjShowTreeAndStats_PathChangeReloadsThePreview()
    {
        var (window, view) = OpenModelTab();
        var reloads = 0;
        Action reload = () => reloads++;
        // Counts preview reload requests; the handler is removed in finally so later tests do not
        // add to the count.
        Vm.RequestReload += reload;
        try
        {
            // Checked before the loads so the tree's nested items are expanded and their texts can
            // be read below.
            view.FindControl<CheckBox>("CheckBoxExpand")!.IsChecked = true;
            var dir = TempDir();
            await Load(view, WriteGltf(dir));
            Assert.Equal(["tri", "O: Tri", "P: Tri", "M: Red"], Texts(view.FindControl<TreeView>("SceneTree")!));
            Assert.Contains("Vertices: 3", Texts(view.FindControl<TreeView>("loadedObj")!));
            // Each load that changes the path asks for one reload: 1 after the glTF, 2 after the
            // OBJ.
            await Until(() => reloads == 1);

            var obj = WriteObj(dir);
            await Load(view, obj);
            Assert.Equal(["box", "O: box.obj", "P: Seat", "M: Wood", "P: Leg", "M: Steel"], Texts(view.FindControl<TreeView>("SceneTree")!));
            var stats = Texts(view.FindControl<TreeView>("loadedObj")!);
            // A subset, because the stats tree shows more lines than these.
            Assert.Subset(stats.ToHashSet(), new HashSet<string> { "Primitives: 2", "Vertices: 4", "Triangles: 2", "Textures: 1", "Materials: 2", "Wood", "Steel" });
            Assert.Equal(obj, view.FindControl<TextBox>("loadedObjPath")!.Text);
            await Until(() => reloads == 2);

            // The load changed the path and the extension: two entries, each undone with its own value.
            var gltf = Path.Combine(dir, "tri.gltf");
            // Outlasts the 400 ms join, so the undos below act on the load's own entries.
            await Settle();
            await Click(view, "undoModel");
            // One undo restores only the extension: the path still names the OBJ while the
            // extension is "gltf" again.
            Assert.Equal((obj, "gltf"), (Vm.CurrentModel.Path, Vm.CurrentModel.Ext));
            await Click(view, "undoModel");
            Assert.Equal((gltf, "gltf"), (Vm.CurrentModel.Path, Vm.CurrentModel.Ext));
            await Click(view, "redoModel");
            await Click(view, "redoModel");
            Assert.Equal((obj, "obj"), (Vm.CurrentModel.Path, Vm.CurrentModel.Ext));

            // Two parents of one name keep both their children; a mesh without a material is
            // listed as "NoMaterial"; "Material_1" is listed after "Material_10".
            var chairs = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(WriteGltf(dir, "chairs.gltf")));
            // Two root nodes, both named "Chair", each with one child; the added mesh 1 has a
            // primitive without a material.
            chairs["scenes"] = Newtonsoft.Json.Linq.JArray.Parse("""[{"nodes":[0,2]}]""");
            chairs["nodes"] = Newtonsoft.Json.Linq.JArray.Parse("""[{"name":"Chair","children":[1]},{"name":"Leg","mesh":0},{"name":"Chair","children":[3]},{"name":"Seat","mesh":1}]""");
            ((Newtonsoft.Json.Linq.JArray)chairs["meshes"]!).Add(Newtonsoft.Json.Linq.JObject.Parse("""{"name":"SeatMesh","primitives":[{"attributes":{"POSITION":0}}]}"""));
            // Written back over the same file before loading it.
            File.WriteAllText(Path.Combine(dir, "chairs.gltf"), chairs.ToString());
            await Load(view, Path.Combine(dir, "chairs.gltf"));
            // Both "Chair" roots become one "O: Chair" that holds both children, Leg and Seat.
            Assert.Equal(["chairs", "O: Chair", "P: Leg", "M: Red", "P: Seat", "M: NoMaterial"], Texts(view.FindControl<TreeView>("SceneTree")!));
            // The library lists Material_10 before Material_1, and the tree follows that order; a
            // name sort would put Material_1 first.
            File.WriteAllText(Path.Combine(dir, "mats.mtl"), "newmtl Material_10\nKd 1 1 1\nnewmtl Material_1\nKd 0.5 0.5 0.5\n");
            File.WriteAllText(Path.Combine(dir, "mats.obj"), "mtllib mats.mtl\nv 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\no Seat\nusemtl Material_10\nf 1 2 3\nusemtl Material_1\nf 1 3 4\n");
            await Load(view, Path.Combine(dir, "mats.obj"));
            Assert.Equal(["mats", "O: mats.obj", "P: Seat", "M: Material_10", "M: Material_1"], Texts(view.FindControl<TreeView>("SceneTree")!));
        }
        finally
        {
            Vm.RequestReload -= reload;
            await Close(window);
        }
    }

    [AvaloniaFact]
    public async Task LoadModel_FromAPickerItemWithoutLocalPath_LoadsATempCopyWithItsExtension()
    {
        var (window, view) = OpenModelTab();
        // "asset:tri.gltf" is a URI of scheme "asset": the picker item has no local path, yet opens for reading.
        var source = WriteGltf(Environment.CurrentDirectory, "asset:tri.gltf");
        try
        {
            Picker.Next.Enqueue(["asset:tri.gltf"]);
            // The copy goes to the temp folder with the item name at the end, after an underscore.
            await Answering(async () => { _ = Click(view, "loadModel"); await Until(() => Vm.CurrentModel.Path?.EndsWith("_asset:tri.gltf") == true); });
            // The extension comes from the item's name.
            Assert.Equal("gltf", Vm.CurrentModel.Ext);
            Assert.StartsWith(Path.GetTempPath(), Vm.CurrentModel.Path);
            Assert.Equal("O: Tri", Vm.SceneRoots.Single().Objects.Single().Name);
        }
        finally
        {
            File.Delete(source);
            await Close(window);
        }
    }

    [AvaloniaFact]
    public async Task ObjectSetup_ReachesModelJs_EnvMapLoadsAndGoes_UndoAndRedo()
    {
        var (window, view) = OpenModelTab();
        try
        {
            var project = NewProject("Setup");
            var dir = TempDir();
            var obj = WriteObj(dir);
            // Two copies of one image under different names, so the second pick is a real path
            // change.
            var (envA, envB) = (CopyOf(Path.Combine(dir, "wood.png"), "envA.png"), CopyOf(Path.Combine(dir, "wood.png"), "envB.png"));
            await Load(view, obj);
            await Settle();
            foreach (var (name, value) in new[] { ("objPosX", 1.5m), ("objRotY", 90m), ("objScaleX", 2m) })
            {
                view.FindControl<NumericUpDown>(name)!.Value = value;
                // Each number change settles on its own, so each gets its own history entry.
                await Settle();
            }
            view.FindControl<CheckBox>("objCastShadows")!.IsChecked = false;
            view.FindControl<CheckBox>("useCulling")!.IsChecked = false;
            view.FindControl<ToggleSwitch>("createPlane")!.IsChecked = true;
            view.FindControl<RadioButton>("objUpX")!.IsChecked = true;
            view.FindControl<CheckBox>("objAddMissingUv")!.IsChecked = false;
            view.FindControl<ComboBox>("selectedUvType")!.SelectedIndex = 3;
            view.FindControl<RadioButton>("UVMapAxisAll")!.IsChecked = true;
            view.FindControl<CheckBox>("raycastLimited")!.IsChecked = false;
            // The switches below change together within one join window.
            await Settle();
            view.FindControl<NumericUpDown>("planeWidth")!.Value = 40;
            await Settle();
            Picker.Next.Enqueue([envA]);
            _ = Click(view, "objLevEnvMapLoadBtn");
            await Until(() => Vm.CurrentModel.EnvMap.Path == envA && Vm.EnvMapImage != null);
            await Settle();
            Picker.Next.Enqueue([envB]);
            _ = Click(view, "objLevEnvMapLoadBtn");
            await Until(() => Vm.CurrentModel.EnvMap.Path == envB);
            await Settle();
            Assert.Equal(envB, view.FindControl<TextBox>("objLevEnvMapPath")!.Text);

            // Writes model.js directly, with no upload.
            await Get<IObjectCreator>().LoadObjToScene(false);
            var js = Read(project, "js/App/model.js");
            Assert.Contains("object.position.set(1.5, 0, 0);", js);
            // The 90° set in the box is written in radians, as π/2.
            Assert.Contains($"object.rotation.set(0, {(Math.PI / 2).DtoJs()}, 0);", js);
            // Only objScaleX was set, yet the output is a uniform scale of 2.
            Assert.Contains("object.scale.setScalar(2);", js);
            Assert.Contains("o.castShadow = false;", js);
            Assert.Contains("o.frustumCulled = false;", js);
            // Width 40 from the box; the height stays at the default 10.
            Assert.Contains("new PlaneGeometry(40, 10)", js);
            Assert.Contains("'assets/other/envB.png'", js);
            // Line endings are normalised so the check holds on either newline style.
            Assert.Contains("const upAxis = 'X';\nconst addMissingUv = false;\nconst uvType = 3;\nconst uvAxis = 'All';\nconst raycastLimited = false;", js.ReplaceLineEndings("\n"));

            // Undo: the env map goes back to A and its preview is drawn again; then the extension A
            // brought (its path from none is not recorded); then the plane width.
            var imageB = Vm.EnvMapImage;
            await Click(view, "undoModel");
            Assert.Equal(envA, Vm.CurrentModel.EnvMap.Path);
            // Undo builds a new preview image, not the one drawn for B.
            Assert.NotSame(imageB, Vm.EnvMapImage);
            await Click(view, "undoModel");
            Assert.Equal("", Vm.CurrentModel.EnvMap.Ext);
            // The third undo uses the main window's command, not the tab's button; RunJobs lets
            // the box pick up the restored value.
            Get<MainWindowViewModel>().UndoCommand.Execute(null);
            Dispatcher.UIThread.RunJobs();
            Assert.Equal(10m, view.FindControl<NumericUpDown>("planeWidth")!.Value);
            await Click(view, "redoModel");
            Assert.Equal(40, Vm.CurrentModel.GroundPlane.Width);
            await Click(view, "redoModel");
            await Click(view, "redoModel");
            Assert.Equal(envB, Vm.CurrentModel.EnvMap.Path);
            // Three undos and three redos: the redo button is disabled, so nothing newer is left
            // in history.
            Assert.False(view.FindControl<Button>("redoModel")!.IsEffectivelyEnabled);

            _ = Click(view, "objLevEnvMapRemoveBtn");
            await Until(() => Vm.EnvMapImage == null);
            Assert.Null(Vm.CurrentModel.EnvMap.Path);
            Assert.Equal("None", view.FindControl<TextBox>("objLevEnvMapPath")!.Text);
            // Removing the env map also deletes the copy made in the project's assets.
            Assert.False(File.Exists(Path.Combine(project.FullPath, "assets/other/envB.png")));
        }
        finally
        {
            await Close(window);
        }
    }

    [AvaloniaFact]
    public async Task TextureGroups_AddEditRemove_GlobalIsOneGroupAndOutlivesAModelChangeUnlessRemoveGlobal()
    {
        var (window, view) = OpenModelTab();
        try
        {
            var dir = TempDir();
            var obj = WriteObj(dir);
            var (red, blue) = (CopyOf(Path.Combine(dir, "wood.png"), "red.png"), CopyOf(Path.Combine(dir, "wood.png"), "blue.png"));
            // Unchecked before the first load, so a later load keeps the Global group.
            view.FindControl<CheckBox>("removeGlobalTooCb")!.IsChecked = false;
            await Load(view, obj);
            var tree = view.FindControl<TreeView>("SceneTree")!;
            // The selected primitive and its material name the new group: "P: Seat*M: Wood".
            tree.SelectedItem = Vm.SceneRoots[0].Objects[0].Primitives.First(p => p.Name == "P: Seat");

            await InDialog<TexturesControl>(view.FindControl<Button>("addTextures")!, async dialog =>
            {
                var vm = (TexturesViewModel)dialog.DataContext!;
                Picker.Next.Enqueue([red, blue]);
                await vm.LoadTexturesCommand.ExecuteAsync(null);
                // The second pick of red is refused with a message answered "Ok"; the group keeps
                // red and blue in pick order.
                Picker.Next.Enqueue([red]);
                var texts = await Answering(() => vm.LoadTexturesCommand.ExecuteAsync(null), "Ok");
                Assert.Contains("already loaded", texts.Single());
                dialog.FindControl<TextBox>("NiceNameBox")!.Text = "Seat colours";
                await vm.SaveTexturesCommand.ExecuteAsync(null);
            });
            var group = Vm.CurrentModel.AllTextures.Single();
            Assert.Equal("P: Seat*M: Wood", group.Name);
            Assert.Equal("Seat colours", group.Features.NiceName);
            Assert.Equal([red, blue], group.Textures.Select(t => t.Path));
            // Lets the list build the item for the new group before its text box is read.
            Dispatcher.UIThread.RunJobs();
            Assert.Equal("Seat colours", view.FindControl<ListBox>("TexturesList")!.GetVisualDescendants().OfType<TextBox>().Single().Text);

            await InDialog<TexturesControl>(ItemButton(view, "TexturesList", "Edit"), async dialog =>
            {
                var vm = (TexturesViewModel)dialog.DataContext!;
                vm.RemoveTextureCommand.Execute(vm.Textures.First(t => t.Path == red));
                dialog.FindControl<TextBox>("NiceNameBox")!.Text = "Body finish";
                await vm.SaveTexturesCommand.ExecuteAsync(null);
            });
            Assert.Equal([blue], group.Textures.Select(t => t.Path));
            Dispatcher.UIThread.RunJobs();
            Assert.Equal("Body finish", view.FindControl<ListBox>("TexturesList")!.GetVisualDescendants().OfType<TextBox>().Single().Text);
            await Click(ItemButton(view, "TexturesList", "Remove"));
            Assert.Empty(Vm.CurrentModel.AllTextures);

            await InDialog<TexturesControl>(view.FindControl<Button>("addGlobalTextures")!, async dialog =>
            {
                var vm = (TexturesViewModel)dialog.DataContext!;
                Picker.Next.Enqueue([red]);
                await vm.LoadTexturesCommand.ExecuteAsync(null);
                await vm.SaveTexturesCommand.ExecuteAsync(null);
            });
            // A second Global group is refused.
            var again = await Answering(() => Vm.OpenGlobalTexturesWindowCommand.ExecuteAsync(null), "Ok");
            Assert.Contains("'Global' already exist", again.Single());
            // A normal group is added directly, so the next load shows that only Global survives.
            Vm.CurrentModel.AllTextures.Add(new AssignedTexture { Name = "P: Leg*M: Steel" });

            await Load(view, WriteGltf(dir));
            Assert.Equal("Global", Vm.CurrentModel.AllTextures.Single().Name);
            view.FindControl<CheckBox>("removeGlobalTooCb")!.IsChecked = true;
            await Load(view, obj);
            Assert.Empty(Vm.CurrentModel.AllTextures);
        }
        finally
        {
            // The setting stays on the shared model state, so it is reset for later tests.
            Vm.CurrentModel.RemoveGlobalToo = false;
            await Close(window);
        }
    }

    [AvaloniaFact]
    public async Task Replacements_AddLabelSave_WrittenToTheMenu_RemoveAndConflictingNamesStopTheUpload()
    {
        var (window, view) = OpenModelTab();
        try
        {
            var project = NewProject("Swaps");
            var dir = TempDir();
            var obj = WriteObj(dir);
            var other = TempDir();
            var (alt, gltf) = (WriteObj(other, "alt.obj"), WriteGltf(other));
            await Load(view, obj);
            view.FindControl<TreeView>("SceneTree")!.SelectedItem = Vm.SceneRoots[0].Objects[0].Primitives.First(p => p.Name == "P: Leg");

            await InDialog<ObjectReplacemens>(view.FindControl<Button>("addObjects")!, async dialog =>
            {
                var vm = (ObjectReplacemensViewModel)dialog.DataContext!;
                // The glTF is refused with a message, and only the OBJ becomes a replacement.
                Picker.Next.Enqueue([gltf, alt]);
                var texts = await Answering(() => vm.LoadObjectsCommand.ExecuteAsync(null), "Ok");
                Assert.Contains("must be of type 'obj'", texts.Single());
                dialog.FindControl<ColorPicker>("BackgroundPicker")!.Color = Colors.Black;
                dialog.FindControl<NumericUpDown>("FontSizeBox")!.Value = 20;
                await vm.SaveReplacementsCommand.ExecuteAsync(null);
            });
            var swap = Vm.CurrentModel.AllObjectSwaps.Single();
            Assert.Equal("P: Leg*M: Steel", swap.Name);
            Assert.Equal((Colors.Black, 20.0), (swap.Options.LabelBackground, swap.Options.LabelFontSize));
            Assert.Equal(alt, swap.Replacements.Single().Path);
            // The replacement's parts are listed as "primitive | material".
            Assert.Contains("P: Seat | M: Wood", swap.Replacements.Single().AllObjectAndMaterialParts);

            Dispatcher.UIThread.RunJobs();
            // The text typed in the list item is the label the menu gets.
            view.FindControl<ListBox>("SwapsList")!.GetVisualDescendants().OfType<TextBox>().Single().Text = "Legs";
            // Writes index.html, where the label, the colour and the replacement path are checked.
            await Get<IObjectCreator>().SetTexturesForObject();
            var html = Read(project, "index.html");
            Assert.Contains("Legs", html);
            Assert.Contains("background:#000000", html);
            Assert.Contains("assets/model/alt.obj", html);

            // Group names must differ once the default prefixes are dropped.
            Vm.CurrentModel.AllTextures.Add(new AssignedTexture { Name = "P: Seat*M: Wood", Features = { NiceName = "Textures assigned for Legs" } });
            var modelJs = Read(project, "js/App/model.js");
            // Two messages, both answered; the conflict is named in the second.
            var refused = await Answering(() => Vm.UploadModelCommand.ExecuteAsync(null), "Ok", "Ok");
            Assert.Equal(2, refused.Count);
            Assert.Contains("Conflicts: Legs", refused[1]);
            // model.js is unchanged, and the busy flag is released on this refused path too.
            Assert.Equal(modelJs, Read(project, "js/App/model.js"));
            Assert.False(Get<AppState>().IsBusy);

            // Groups are cleared first so only the swap is left to remove.
            Vm.CurrentModel.AllTextures.Clear();
            await Click(ItemButton(view, "SwapsList", "Remove"));
            Assert.Empty(Vm.CurrentModel.AllObjectSwaps);
        }
        finally
        {
            await Close(window);
        }
    }

    [AvaloniaFact]
    public async Task AddModelToScene_CopiesAndWritesTheProject_PreviewShowsIt_PageMakesTheUsdz()
    {
        var (window, view) = OpenModelTab();
        // Waits up to 5 s (50 × 100 ms) for Node to be detected.
        for (int i = 0; i < 50 && !Get<ProjectSetupViewModel>().IsNodeInstalled; i++)
            await Task.Delay(100);
        var project = NewProject("Upload");
        try
        {
            // NPM mode: offline, node_modules.zip is unpacked.
            await UseNpm();
            Assert.True(File.Exists(Path.Combine(project.FullPath, "node_modules", "three", "package.json")));
            // Port 3000 is fixed: wait while another program's preview still holds it.
            for (int i = 0; i < 120 && await WebViewProvider.WaitForServerAsync("http://localhost:3000/", 1, 0); i++)
                await Task.Delay(1000);
            await NodeServerManager.StartNodeServerAsync(project.FullPath);
            Assert.True(await WebViewProvider.WaitForServerAsync("http://localhost:3000/", 20, 250));
            Assert.Contains("Serving " + project.FullPath, NodeService.Status.Log);
            Get<ProjectSetupViewModel>().NavigatePreviewCommand.Execute(null);
            var web = window.FindControl<NativeWebView>("WebViewControl")!;
            // The page has set window.app once its script is running.
            await PageSays(web, "String(!!window.app)", "true");

            var dir = TempDir();
            var obj = WriteObj(dir);
            await Load(view, obj);
            Vm.CurrentModel.AllTextures.Add(new AssignedTexture { Name = "P: Seat*M: Wood", Features = { NiceName = "Colours" }, Textures = { new TextureItem { Path = Path.Combine(dir, "wood.png") } } });

            // Z up, planar UVs along Z for the Leg (its faces have none), picks limited to the Seat's group.
            view.FindControl<RadioButton>("objUpZ")!.IsChecked = true;
            view.FindControl<CheckBox>("objAddMissingUv")!.IsChecked = true;
            view.FindControl<ComboBox>("selectedUvType")!.SelectedIndex = 1;
            view.FindControl<RadioButton>("UVMapAxisZ")!.IsChecked = true;
            view.FindControl<CheckBox>("raycastLimited")!.IsChecked = true;

            _ = Click(view, "loadObjectToScene");
            var model = Path.Combine(project.FullPath, "assets", "model");
            // The USDZ is made last, so its file marks the end of the copy.
            await Until(() => File.Exists(Path.Combine(model, "box.usdz")), 120);
            Assert.True(File.Exists(Path.Combine(model, "box.mtl")) && File.Exists(Path.Combine(model, "wood.png")));
            Assert.Contains("const modelUrl = 'assets/model/box.obj';", Read(project, "js/App/model.js"));
            Assert.Contains("Colours", Read(project, "index.html"));
            Assert.Equal("Mat. Groups: 1", Get<AppState>().CurrentProjectConfig.SceneStats.LabelSceneImgGroups);
            // The file can appear before it is complete: wait until it holds more than 100 bytes
            // and the command has ended.
            await Until(() => new FileInfo(Path.Combine(model, "box.usdz")).Length > 100 && !Vm.UploadModelCommand.IsRunning, 30);
            // USDZ is a zip archive, and zip files begin with "PK".
            Assert.Equal("PK", File.ReadAllText(Path.Combine(model, "box.usdz"))[..2]);

            // Two meshes: the Seat and the Leg.
            await PageSays(web, "(async () => { await window.app.ready; let n = 0; app.object?.traverse((o) => o.isMesh && n++); return String(n); })()", "2");
            // Expects a rounded world direction y of 1 with Z up, six UV numbers for the Leg's
            // three vertices, a hit on the Seat, and no hit on the Leg because picks are limited
            // to the Seat's group.
            await PageSays(web, """
                (async () => { await app.ready; const o = app.object, r = app.renderer.domElement.getBoundingClientRect();
                  const at = (name, x, y) => { const v = o.getObjectByName(name).localToWorld(o.position.clone().set(x, y, 0)).project(app.camera);
                    return app.raycast.pick({ clientX: r.left + (v.x + 1) / 2 * r.width, clientY: r.top + (1 - v.y) / 2 * r.height })?.object.name ?? 'none'; };
                  return [Math.round(o.getWorldDirection(o.position.clone()).y), o.getObjectByName('Leg').geometry.attributes.uv?.array.join(), at('Seat', 0.67, 0.33), at('Leg', 0.33, 0.67)].join(' '); })()
                """, "1 0,0,1,1,0,1 Seat none");

            // A new model releases the old one's tracked files, its .mtl too.
            await Load(view, WriteGltf(dir));
            // Neither the OBJ nor its .mtl stays tracked.
            Assert.DoesNotContain(AssetTracker.GetAllAssets(), a => a.OriginalPath == Path.Combine(dir, "box.mtl") || a.OriginalPath == obj);

            // A model whose name has a quote makes its USDZ too.
            await Load(view, WriteObj(dir, "chair's.obj"));
            _ = Click(view, "loadObjectToScene");
            // Waits for the start first; otherwise the next wait would pass before the command
            // began.
            await Until(() => Vm.UploadModelCommand.IsRunning);
            await Until(() => !Vm.UploadModelCommand.IsRunning, 120);
            Assert.Equal("PK", File.ReadAllText(Path.Combine(model, "chair's.usdz"))[..2]);
        }
        finally
        {
            // The groups live on the shared model state, so they are cleared for later tests.
            Vm.CurrentModel.AllTextures.Clear();
            await Close(window);
        }
    }
}
