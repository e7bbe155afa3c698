using System.Net.Http;
using System.Text;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using AldeZa.Helpers;
using AldeZa.Models;
using AldeZa.Services;
using AldeZa.UserControls;
using AldeZa.ViewModels;
using AldeZa.Views;
using static AldeZa.Tests.TestSupport;

namespace AldeZa.Tests;

/// <summary>The Project tab of the main window, driven through its controls.</summary>
public class ProjectTests
{
    /// <summary>
    /// A short timeout makes Served answer false quickly when nothing is listening.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(2) };

    private static async Task<(MainWindow, ProjectSetup)> OpenTab()
    {
        // Set before the window opens, so it opens on the Project tab.
        Get<MainWindowViewModel>().SelectedTabIndex = 0;
        var window = OpenMain();
        // Waits up to 5 s (50 × 100 ms) for Node to be detected.
        for (int i = 0; i < 50 && !Get<ProjectSetupViewModel>().IsNodeInstalled; i++)
            await Task.Delay(100);
        return (window, window.GetVisualDescendants().OfType<ProjectSetup>().Single());
    }

    /// <summary>No project open yet, as at the program's start; Node switched as given.</summary>
    private static void NoProject(ProjectSetup tab, bool node)
    {
        // A new, empty Project stands for having no project open.
        Get<IProjectCreator>().RestoreProject(new Project());
        tab.FindControl<ToggleSwitch>("UseNodeServer")!.IsChecked = node;
    }

    /// <summary>Types the name, picks the root folder and presses Create Project.</summary>
    private static async Task<List<string>> Create(ProjectSetup tab, string name, string root, params string[] answers)
    {
        tab.FindControl<TextBox>("ProjectName")!.Text = name;
        Picker.Next.Enqueue([root]);
        await Click(tab, "pickProjFolder");
        // Returns the texts of the message boxes, each answered in turn.
        return await Answering(() => Click(tab, "projectCreate"), answers);
    }

    /// <summary>True when the preview server at port 3000 serves this file of the project.</summary>
    private static async Task<bool> Served(string file)
    {
        // Any failure, such as a refused connection or the 2 s timeout, counts as not served.
        try { return (await Http.GetAsync("http://localhost:3000/" + file)).IsSuccessStatusCode; }
        catch (Exception) { return false; }
    }

    [AvaloniaFact]
    public async Task NewProject_CreatesTemplateUnderRoot_PreviewShowsIt_NextProjectEndsTheOldServer_ExistingNameRefused()
    {
        var (window, tab) = await OpenTab();
        try
        {
            var root = TempDir();
            NoProject(tab, node: true);
            // Empty: the create showed no message.
            Assert.Empty(await Create(tab, "Alpha", root));
            var alpha = Get<IProjectCreator>().CurrentProject;
            Assert.Equal(Path.Combine(root, "Alpha"), alpha.FullPath);
            Assert.All(ProjectCreator.FilesToCopy, f => Assert.True(File.Exists(Path.Combine(alpha.FullPath, f)), f));
            // The template is what the default settings (CDN) generate.
            Assert.Contains("https://cdn.jsdelivr.net/npm/three@v0.185.0/build/three.module.js", Read(alpha, "index.html"));
            Assert.Contains("gstatic.com/draco", Read(alpha, "js/App/model.js"));
            var web = window.FindControl<NativeWebView>("WebViewControl")!;
            // With Node on, the preview opens the project's server at port 3000.
            await Until(async () => await web.InvokeScript("location.href") == "http://localhost:3000/");

            // Alpha's work: NPM, no statistics, a model. Beta (No: copy the project, new name) keeps it.
            await UseNpm();
            tab.FindControl<CheckBox>("addStats")!.IsChecked = false;
            await Click(tab, "updateProjSettings");
            // A model placed straight into the project's model folder; after a refresh the page
            // builds a scene.
            WriteGltf(Path.Combine(alpha.FullPath, "assets", "model"));
            await Click(tab, "refreshPreview");
            await Until(async () => await web.InvokeScript("String(!!window.app?.scene)") == "true");
            var errors = new List<string>();
            // Errors are collected from here on, so they cover only Beta's page.
            web.ConsoleMessage += (_, e) => { if (e.Level == "error") errors.Add(e.Message); };
            var texts = await Create(tab, "Beta", root, "No");
            Assert.Contains("already work on project Alpha", texts.Single());
            Assert.Equal(Read(alpha, "js/MainApp.js"), Read(Get<IProjectCreator>().CurrentProject, "js/MainApp.js"));
            Assert.True(File.Exists(Path.Combine(root, "Beta", "assets", "model", "tri.gltf")));
            await Until(async () => await web.InvokeScript("String(!!window.app?.scene)") == "true");
            Assert.Empty(errors);
            File.WriteAllText(Path.Combine(root, "Beta", "beta.txt"), "Beta");
            // The server now serves Beta's folder.
            await Until(() => Served("beta.txt"));

            texts = await Create(tab, "Alpha", root, "Ok");
            Assert.Equal("The project directory already exists. Please change project name.", texts.Single());
            // The refused create leaves Beta open.
            Assert.Equal("Beta", Get<IProjectCreator>().CurrentProject.Name);
        }
        finally { await Close(window); }
    }

    [AvaloniaFact]
    public async Task OpenProject_BringsSettingsModelAndTextureGroupsBack_MovedFolderIsRelinkedToThePickedOne()
    {
        var (window, tab) = await OpenTab();
        try
        {
            var vm = Get<ProjectSetupViewModel>();
            var project = NewProject("Opened");
            var state = Get<AppState>();
            var original = WriteGltf(TempDir());
            state.CurrentModelState.Path = original;
            Get<IProjectCreator>().FileCopy(original, ProjectCreator.FoldersToCopy[1]);
            state.CurrentModelState.AllTextures = [new AssignedTexture { Name = "Seat" }];
            // Saved with these values, then changed in memory, so the load shows that they come
            // back from the file.
            state.CurrentProjectConfig.GridSize = 33;
            state.CurrentProjectConfig.UseNodeServer = false;
            var file = Path.Combine(TempDir(), "Opened.3proj");
            ProjectPersistence.SaveProject(state, file);

            state.CurrentProjectConfig.GridSize = 10;
            state.CurrentModelState.AllTextures = [];
            Picker.Next.Enqueue([file]);
            await Click(tab, "projectLoad");
            Assert.Equal(33, vm.CurrentProjConfig.GridSize);
            Assert.Equal(33m, tab.FindControl<NumericUpDown>("gridSize")!.Value);
            Assert.Equal(original, Get<AppState>().CurrentModelState.Path);
            Assert.Equal("Seat", Get<AppState>().CurrentModelState.AllTextures.Single().Name);

            // The folder moves and the model's source is gone: a wrong folder is refused, the right one relinked.
            var moved = Path.Combine(TempDir(), "Opened");
            Directory.Move(project.FullPath, moved);
            File.Delete(original);
            Picker.Next.Enqueue([file]);
            // Three picks are taken in turn: the project file, a folder that is not a project,
            // then the moved one.
            Picker.Next.Enqueue([TempDir()]);
            Picker.Next.Enqueue([moved]);
            // Three answers: Yes to look for the folder, Ok to the refusal, Yes again for the
            // second folder.
            var texts = await Answering(() => Click(tab, "projectLoad"), "Yes", "Ok", "Yes");
            Assert.Equal("Selected folder is not a valid AldeZa project.", texts[1]);
            Assert.Equal(moved, Get<AppState>().ProjectInfo.FullPath);
            // The model path now points into the moved project.
            Assert.StartsWith(moved, Get<AppState>().CurrentModelState.Path);
            Assert.True(File.Exists(Get<AppState>().CurrentModelState.Path));
            // The relinked folder is saved back into the project file.
            Assert.Equal(moved, ProjectPersistence.LoadProject(file).ProjectInfo.FullPath);
        }
        finally { await Close(window); }
    }

    [AvaloniaFact]
    public async Task SaveAndSaveAs_WriteBase64ProjectAndSignature_JoinRecent_SaveAsEnabledOnceSaved()
    {
        var (window, tab) = await OpenTab();
        try
        {
            var project = NewProject("Saving");
            var items = window.GetLogicalDescendants().OfType<Avalonia.Controls.MenuItem>().ToList();
            var (file, saveAs) = (items.Single(m => (string?)m.Header == "_File"), items.Single(m => (string?)m.Header == "Save _As"));
            file.IsSubMenuOpen = true;
            Assert.False(saveAs.IsEffectivelyEnabled);
            file.IsSubMenuOpen = false;

            var saved = Path.Combine(TempDir(), "Saving.3proj");
            Picker.Next.Enqueue([saved]);
            await Click(tab, "projectSave");
            // The project file is Base64 of UTF-8 JSON.
            var json = Encoding.UTF8.GetString(Convert.FromBase64String(File.ReadAllText(saved)));
            Assert.Contains("\"Name\": \"Saving\"", json);
            // The project folder's marker file holds the project's id.
            Assert.Contains("GUID=" + project.Id, File.ReadAllText(Path.Combine(project.FullPath, ".aldeza.project")));
            Assert.Contains(saved, SettingsManager.Instance.Current.RecentFiles);
            file.IsSubMenuOpen = true;
            Assert.True(saveAs.IsEffectivelyEnabled);
            file.IsSubMenuOpen = false;

            var copy = Path.Combine(TempDir(), "Copy.3proj");
            Picker.Next.Enqueue([copy]);
            await Get<MainWindowViewModel>().SaveProjectAsCommand.ExecuteAsync(null);
            Assert.Contains(copy, SettingsManager.Instance.Current.RecentFiles);
            // The Save As target is deleted; the plain Save below writes it again, which shows
            // that Save now goes to the Save As file.
            File.Delete(copy);
            await Click(tab, "projectSave"); // saved before: no picker, the same file
            Assert.Equal(project.Id, ProjectPersistence.LoadProject(copy).ProjectInfo.Id);
        }
        finally { await Close(window); }
    }

    [AvaloniaFact]
    public async Task CdnOrNpm_NpmUnpacksNodeModulesAndRewritesImportMapAndDraco_CdnRemovesThem_NpmNeedsNode()
    {
        var (window, tab) = await OpenTab();
        var vm = Get<ProjectSetupViewModel>();
        int reloads = 0;
        Action reloaded = () => reloads++;
        vm.RequestReload += reloaded;
        // A switch ends by reloading the preview.
        async Task Switch(RadioButton to) { int before = reloads; to.IsChecked = true; await Until(() => reloads > before); }
        try
        {
            NoProject(tab, node: true);
            await Create(tab, "Packages", TempDir());
            var project = Get<IProjectCreator>().CurrentProject;
            Get<AppState>().CurrentModelState.Path = WriteGltf(TempDir());
            var modules = Path.Combine(project.FullPath, "node_modules");
            RadioButton cdn = tab.FindControl<RadioButton>("rbFromCdn")!, npm = tab.FindControl<RadioButton>("rbFromNpm")!;
            Assert.True(npm.IsEnabled);
            // Starts from CDN so the switch to NPM is a real change.
            if (npm.IsChecked == true) await Switch(cdn);

            var texts = await Answering(() => Switch(npm), "Ok");
            // Offline, the NPM switch shows this message, then unpacks the packages.
            Assert.StartsWith("No Internet connection", texts.Single());
            Assert.True(Directory.Exists(Path.Combine(modules, "three")));
            Assert.Contains("/node_modules/three/build/three.module.js", Read(project, "index.html"));
            Assert.Contains("'./node_modules/three/examples/jsm/libs/draco/'", Read(project, "js/App/model.js"));

            await Switch(cdn);
            Assert.False(Directory.Exists(modules));
            Assert.Contains("cdn.jsdelivr.net", Read(project, "index.html"));
            Assert.Contains("gstatic.com/draco", Read(project, "js/App/model.js"));

            vm.CurrentProjConfig.UseNodeServer = false;
            // With Node off, the NPM choice is refused and CDN is checked again; no node_modules
            // folder appears.
            texts = await Answering(async () => { npm.IsChecked = true; await Until(() => cdn.IsChecked == true); }, "Ok");
            Assert.Equal("This option can be used only if your project running on node server.", texts.Single());
            Assert.False(Directory.Exists(modules));
        }
        finally
        {
            vm.RequestReload -= reloaded;
            await Close(window);
        }
    }

    [AvaloniaFact]
    public async Task NodeServer_OffBeforeCreate_PreviewGetsTypedAddress_SwitchingWithAProjectStartsAndEndsItsServer()
    {
        var (window, tab) = await OpenTab();
        try
        {
            NoProject(tab, node: false);
            // Typed while Node is off and no project is open; the preview takes this address.
            tab.FindControl<TextBox>("serverAddress")!.Text = "http://localhost:3999/";
            await Create(tab, "Unserved", TempDir());
            var project = Get<IProjectCreator>().CurrentProject;
            File.WriteAllText(Path.Combine(project.FullPath, "unserved.txt"), "x");
            Assert.False(await Served("unserved.txt"));
            Assert.Equal("http://localhost:3999/", MainWindowViewModel.ServerAddress);
            // The switch is disabled while a project is open.
            Assert.False(tab.FindControl<ToggleSwitch>("UseNodeServer")!.IsEnabled);

            // With a project the switch moves only by undo/redo; its handler serves or ends the project.
            var config = Get<ProjectSetupViewModel>().CurrentProjConfig;
            config.UseNodeServer = true;
            await Until(() => Served("unserved.txt"));
            await Until(() => MainWindowViewModel.ServerAddress == "http://localhost:3000/");
            config.UseNodeServer = false;
            // Turning Node off ends the server, so the file is no longer served.
            await Until(async () => !await Served("unserved.txt"));
        }
        finally { await Close(window); }
    }

    [AvaloniaFact]
    public async Task NavigateAndReload_ThePreviewGoesToTheTypedAddressAndReloads()
    {
        var (window, tab) = await OpenTab();
        try
        {
            var project = NewProject("Nav");
            File.WriteAllText(Path.Combine(project.FullPath, "nav.html"), "<html><body>nav</body></html>");
            await NodeServerManager.StartNodeServerAsync(project.FullPath);
            await Until(() => Served("nav.html"));
            tab.FindControl<TextBox>("serverAddress")!.Text = "http://localhost:3000/nav.html";
            Assert.Equal("http://localhost:3000/nav.html", MainWindowViewModel.ServerAddress);

            var web = window.FindControl<NativeWebView>("WebViewControl")!;
            await Click(tab, "navigatePreview");
            await Until(async () => await web.InvokeScript("location.href") == "http://localhost:3000/nav.html");
            // The mark lives only in this page, so "undefined" after the refresh shows the page
            // really reloaded.
            await web.InvokeScript("window.mark = 1");
            await Click(tab, "refreshPreview");
            await Until(async () => await web.InvokeScript("String(window.mark)") == "undefined");
        }
        finally
        {
            // The typed address is the project's own, which a later Node switch-off previews.
            tab.FindControl<TextBox>("serverAddress")!.Text = "http://localhost:3000/";
            await Close(window);
        }
    }

    [AvaloniaFact]
    public async Task UpdateSettings_HelpersStatsFullScreenAndMenuFollowTheCheckBoxes()
    {
        var (window, tab) = await OpenTab();
        try
        {
            var project = NewProject("Settings");
            string[] boxes = ["addGrid", "addAxisHelper", "addStats", "arrowHelperRayCast", "addCameraHelper", "addObjectHelper",
                "incFullScreenButton", "incHelp", "incSceneExort", "addRemoveAllHtml", "incLoader"];
            string MainApp() => Read(project, "js/MainApp.js");
            // Both states are checked, so every part is shown to be added and removed by its box.
            foreach (var on in new[] { true, false })
            {
                foreach (var box in boxes) tab.FindControl<CheckBox>(box)!.IsChecked = on;
                tab.FindControl<NumericUpDown>("gridSize")!.Value = 25;
                tab.FindControl<ColorPicker>("setHelpersColor")!.Color = Avalonia.Media.Colors.Red;
                await Click(tab, "updateProjSettings");
                Assert.Equal(on, MainApp().Contains("new GridHelper(25, 10, '#FF0000'"));
                Assert.Equal(on, MainApp().Contains("new AxesHelper("));
                Assert.Equal(on, MainApp().Contains("new Stats()"));
                Assert.Equal(on, MainApp().Contains("new ArrowHelper("));
                Assert.Equal(on, MainApp().Contains("import { CameraHelper } from 'three';"));
                Assert.Equal(on, Read(project, "js/App/model.js").Contains("new BoxHelper("));
                Assert.Equal(on, Read(project, "index.html").Contains("id=\"fullScreenButton\""));
                Assert.Equal(on, Read(project, "index.html").Contains("Controls Help"));
                Assert.Equal(on, Read(project, "index.html").Contains("id=\"exportGltf\""));
                // These CSS rules appear only when the boxes are off.
                Assert.Equal(!on, Read(project, "css/style.css").Contains("#mainContent {"));
                // Matches a literal "\n", so the generated CSS must use LF line breaks here.
                Assert.Equal(!on, Read(project, "css/style.css").Contains("#loaderText, #customLoader {\n    display: none !important;"));
            }
        }
        finally { await Close(window); }
    }

    [AvaloniaFact]
    public async Task UndoRedo_FromTheEditMenu_StepsAProjectSettingBackAndForth()
    {
        var (window, tab) = await OpenTab();
        try
        {
            var main = Get<MainWindowViewModel>();
            main.SelectedTabIndex = 0;
            var config = Get<ProjectSetupViewModel>().CurrentProjConfig;
            var grid = tab.FindControl<CheckBox>("addGrid")!;
            var size = tab.FindControl<NumericUpDown>("gridSize")!;
            // A CDN/NPM switch refused for want of a project leaves no history behind to spoil the next entry.
            NoProject(tab, node: false);
            // Waits longer than the 400 ms join so each change has its own history entry.
            await Task.Delay(1000);
            var other = tab.FindControl<RadioButton>(tab.FindControl<RadioButton>("rbFromNpm")!.IsChecked == true ? "rbFromCdn" : "rbFromNpm")!;
            // The refused switch shows this single message.
            Assert.Equal("Please create project first.", (await Answering(async () => { other.IsChecked = true; await Task.Delay(1000); }, "Ok")).Single());
            bool was = config.AddGrid;
            double wasSize = config.GridSize;
            grid.IsChecked = !was;
            await Task.Delay(1000);
            size.Value = (decimal)wasSize + 7;
            await Task.Delay(1000);

            main.UndoCommand.Execute(null);
            // Undo moves both the setting and the box.
            Assert.Equal(wasSize, config.GridSize);
            Assert.Equal((decimal)wasSize, size.Value);
            main.UndoCommand.Execute(null);
            Assert.Equal(was, grid.IsChecked);
            main.RedoCommand.Execute(null);
            Assert.Equal(!was, config.AddGrid);
            main.RedoCommand.Execute(null);
            Assert.Equal(wasSize + 7, config.GridSize);
        }
        finally { await Close(window); }
    }

    [AvaloniaFact]
    public async Task WithoutAProject_SaveAndUpdateAskForOne_CreateAsksForNameAndRoot_CancelKeepsTheProject()
    {
        var (window, tab) = await OpenTab();
        try
        {
            NoProject(tab, node: false);
            Assert.Equal("Please create project first.", (await Answering(() => Click(tab, "projectSave"), "Ok")).Single());
            Assert.Equal("Please create project first.", (await Answering(() => Click(tab, "updateProjSettings"), "Ok")).Single());

            tab.FindControl<TextBox>("ProjectName")!.Text = "";
            // An empty name is refused before anything else is asked.
            var texts = await Answering(() => Click(tab, "projectCreate"), "Ok");
            Assert.Equal("Please write project name and find server root folder.", texts.Single());

            var root = TempDir();
            await Create(tab, "Kept", root);
            // Cancel creates no folder and keeps "Kept" open.
            await Create(tab, "Dropped", root, "Cancel");
            Assert.False(Directory.Exists(Path.Combine(root, "Dropped")));
            Assert.Equal("Kept", Get<IProjectCreator>().CurrentProject.Name);
        }
        finally { await Close(window); }
    }

    [AvaloniaFact]
    public async Task UndoSteps_TwoSettingsChangedTogether_PastARefusedCdnSwitch_NodeOffPreviewsTheTypedAddress()
    {
        var (window, tab) = await OpenTab();
        var config = Get<ProjectSetupViewModel>().CurrentProjConfig;
        try
        {
            var main = Get<MainWindowViewModel>();
            var (grid, size) = (tab.FindControl<CheckBox>("addGrid")!, tab.FindControl<NumericUpDown>("gridSize")!);
            NoProject(tab, node: false);
            await Task.Delay(1000);
            double wasSize = config.GridSize;
            size.Value = (decimal)wasSize + 1;
            await Task.Delay(1000);
            var other = tab.FindControl<RadioButton>(tab.FindControl<RadioButton>("rbFromNpm")!.IsChecked == true ? "rbFromCdn" : "rbFromNpm")!;
            await Answering(async () => { other.IsChecked = true; await Task.Delay(1000); }, "Ok");
            // Two settings within the 400 ms of one history entry: each is undone to its own value.
            bool was = config.AddGrid;
            grid.IsChecked = !was;
            size.Value = (decimal)wasSize + 2;
            await Task.Delay(1000);

            main.UndoCommand.Execute(null);
            Assert.Equal(wasSize + 1, config.GridSize);
            Assert.Equal(!was, config.AddGrid);
            main.UndoCommand.Execute(null);
            Assert.Equal(was, config.AddGrid);
            // The refused switch left no entry: the next undo is the size set before it.
            Assert.Empty(await Answering(async () => { main.UndoCommand.Execute(null); await Task.Delay(500); }));
            Assert.Equal(wasSize, config.GridSize);

            // Node switched off for a project: the preview goes to the address typed for it, which stays.
            NoProject(tab, node: true);
            tab.FindControl<TextBox>("serverAddress")!.Text = "http://localhost:3999/";
            await Create(tab, "OwnServer", TempDir());
            // With Node on, the project's own server address is used, not the typed one.
            Assert.Equal("http://localhost:3000/", MainWindowViewModel.ServerAddress);
            config.UseNodeServer = false;
            await Until(() => MainWindowViewModel.ServerAddress == "http://localhost:3999/");
            Assert.Equal("http://localhost:3999/", config.ServerAddress);
        }
        finally
        {
            // The test typed 3999 for this project, so the default address is put back for later
            // tests.
            config.ServerAddress = "http://localhost:3000/";
            await Close(window);
        }
    }
}
