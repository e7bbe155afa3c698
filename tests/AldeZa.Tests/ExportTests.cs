using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CommunityToolkit.Mvvm.Input;
using AldeZa.Helpers;
using AldeZa.Models;
using AldeZa.Services;
using AldeZa.ViewModels;
using AldeZa.Views;
using Newtonsoft.Json.Linq;
using static AldeZa.Tests.TestSupport;

namespace AldeZa.Tests;

public class ExportTests
{
    /// <summary>
    /// Starts Debian's python3 (pyftpdlib is its package; PYENV_VERSION picks it where pyenv's shims
    /// come first) with the arguments, a loopback server, and waits until it says it listens there.
    /// </summary>
    private static async Task<Process> Serve(int port, params string[] args)
    {
        // Both streams are redirected so the startup line can be read from either.
        var info = new ProcessStartInfo("python3") { RedirectStandardError = true, RedirectStandardOutput = true, Environment = { ["PYENV_VERSION"] = "system" } };
        foreach (var a in args) info.ArgumentList.Add(a);
        var process = Process.Start(info)!;
        var listening = new TaskCompletionSource();
        // Both streams are watched because the listening line may come on either. TrySetResult,
        // not SetResult, since later lines can also name the address and a second SetResult would
        // throw.
        DataReceivedEventHandler said = (_, e) => { if (e.Data?.Contains($"127.0.0.1:{port}") == true) listening.TrySetResult(); };
        process.OutputDataReceived += said;
        process.ErrorDataReceived += said;
        process.BeginErrorReadLine();
        process.BeginOutputReadLine();
        // The server gets 20 seconds to announce itself; otherwise it is killed so no stray
        // process holds the port, and the test fails.
        if (await Task.WhenAny(listening.Task, Task.Delay(20000)) == listening.Task) return process;
        process.Kill();
        throw new Exception("python3 " + string.Join(' ', args) + " did not start");
    }

    private static async Task Stop(Process process)
    {
        // Waiting for the exit before Dispose means the server has really ended, and its port is
        // free, when the test returns.
        process.Kill();
        await process.WaitForExitAsync();
        process.Dispose();
    }

    /// <summary>The window the task opens as a dialog of owner, once it is shown.</summary>
    private static async Task<T> Opened<T>(Window owner) where T : Window
    {
        // Polls at most 100 times with 20 ms pauses, about 2 seconds. The headless dispatcher only
        // runs queued jobs when pumped, so the window cannot appear without RunJobs.
        for (int i = 0; i < 100; i++)
        {
            Dispatcher.UIThread.RunJobs();
            if (owner.OwnedWindows.OfType<T>().FirstOrDefault() is { } w) return w;
            await Task.Delay(20);
        }
        throw new Exception(typeof(T).Name + " did not open");
    }

    [AvaloniaFact]
    public async Task Ftp_UploadsProject_PlainAndMinified_MakesIframe_SavesLoadsRemovesInfo_WrongPasswordFails()
    {
        var remote = Directory.CreateTempSubdirectory("aldeza-ftp-").FullName;
        int port = UsdExportServer.GetFreePort();
        // pyftpdlib flags: -i binds to loopback, -p port, -u/-P credentials, -d the served folder,
        // -w write permission, which uploads need.
        var ftpd = await Serve(port, "-m", "pyftpdlib", "-i", "127.0.0.1", "-p", port.ToString(), "-u", "user", "-P", "pass", "-d", remote, "-w");
        var minify = SettingsManager.CurrentSettings.UserSettings.MinifyCodeOnFtpExport;
        var ar = FreshState().CurrentSceneConfig.ArVr;
        var arOn = ar.EnableAR;
        var model = Get<AppState>().CurrentModelState;
        var modelPath = model.Path;
        try
        {
            // AR stays off for the first upload, since the AR check would show a warning and
            // Assert.Empty expects no message box at all.
            ar.EnableAR = false;
            var project = NewProject("Ftp");
            var vm = Get<FTPSetupViewModel>();
            var ftp = vm.CurrentFtpConfig;
            (ftp.FtpHost, ftp.FtpPort, ftp.FtpUserName, ftp.FtpUserPassword, ftp.FtpRemoteFolder) = ("127.0.0.1", port, "user", "pass", "site/plain");

            SettingsManager.CurrentSettings.UserSettings.MinifyCodeOnFtpExport = false;
            Assert.Empty(await Answering(() => vm.UploadProjectCommand.ExecuteAsync(null)));
            foreach (var file in ProjectCreator.FilesToCopy)
                Assert.Equal(Read(project, file), File.ReadAllText(Path.Combine(remote, "site/plain", file)));
            Assert.Contains("src=\"https://127.0.0.1/site/plain\"", ftp.IFrameHtml);
            Assert.Contains(".iframeContainer", ftp.IFrameCss);
            // Progress is back at 0 once the upload ends.
            Assert.Equal(0, vm.ProgressValue);

            // Minified on the server, restored at home; the backup folder stays at home. AR without
            // a USDZ file beside the model warns and uploads.
            SettingsManager.CurrentSettings.UserSettings.MinifyCodeOnFtpExport = true;
            // The model is written to a fresh folder with no .usdz beside it, so enabling AR makes
            // the upload warn.
            model.Path = WriteObj(Directory.CreateTempSubdirectory("aldeza-model-").FullName);
            ar.EnableAR = true;
            ftp.FtpRemoteFolder = "site/min";
            var mainJs = Read(project, "js/main.js");
            // "Ok" answers the missing-USDZ warning; the upload then goes on.
            Assert.StartsWith("Usdz 3D model file not found.", (await Answering(() => vm.UploadProjectCommand.ExecuteAsync(null), "Ok")).Single());
            ar.EnableAR = false;
            // The remote main.js is minified, so it is shorter. The local copy must come back byte
            // for byte after the upload.
            Assert.True(File.ReadAllText(Path.Combine(remote, "site/min/js/main.js")).Length < mainJs.Length);
            Assert.Equal(mainJs, Read(project, "js/main.js"));
            Assert.False(Directory.Exists(Path.Combine(remote, "site/min/_tempBackup")));
            Assert.Contains("https://127.0.0.1/site/min", ftp.IFrameHtml);

            Assert.Equal(["All FTP credentials are saved."], await Answering(() => vm.SaveFtpInfoCommand.ExecuteAsync(null), "Ok"));
            SettingsManager.Instance.Load();
            // Load replaces the config object, so the view model's current one is fetched again
            // before it is edited.
            ftp = vm.CurrentFtpConfig;
            ftp.FtpHost = "elsewhere";
            await Answering(() => vm.LoadFtpInfoCommand.ExecuteAsync(null), "Ok");
            Assert.Equal(("127.0.0.1", port, "site/min"), (vm.CurrentFtpConfig.FtpHost, vm.CurrentFtpConfig.FtpPort, vm.CurrentFtpConfig.FtpRemoteFolder));

            // Everything but the password stays from the saved profile, so the failure comes from
            // the login alone.
            vm.CurrentFtpConfig.FtpUserPassword = "wrong";
            var texts = await Answering(() => vm.UploadProjectCommand.ExecuteAsync(null), "Ok");
            Assert.Contains("Please check connection parameters.", texts.Single());
            // A failed upload must bring the upload button back.
            Assert.True(vm.IsUploadVisible);

            await Answering(() => vm.RemoveFtpInfoCommand.ExecuteAsync(null), "Ok");
            Assert.Equal("", vm.CurrentFtpConfig.FtpHost);
            SettingsManager.Instance.Load();
            Assert.Equal("", SettingsManager.CurrentSettings.FtpConfig.FtpHost);
        }
        finally
        {
            // Shared settings and state are restored before the server stops, so other tests see
            // them unchanged.
            SettingsManager.CurrentSettings.UserSettings.MinifyCodeOnFtpExport = minify;
            ar.EnableAR = arOn;
            model.Path = modelPath;
            await Stop(ftpd);
        }
    }

    [AvaloniaFact]
    public async Task Woo_ConnectsListsShop_BuildsAttributesAndVariations_UploadsProduct_RemovesAttributes_WrongKeyFails()
    {
        int port = UsdExportServer.GetFreePort();
        // The stub path is relative to the test output folder. The key and secret given here are
        // the only ones it accepts.
        var shop = await Serve(port, Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/WooShop/shop.py"), port.ToString(), "--key", "ck_test", "--secret", "cs_test");
        using var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/wp-json/wc/v3/") };
        // Basic auth with key:secret, the same pair the stub was started with.
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("ck_test:cs_test")));
        // Without a body this GETs, with one it POSTs the body as JSON; either way the reply is
        // parsed.
        async Task<JToken> Shop(string path, object? body = null) => JToken.Parse(await (body == null ? await http.GetAsync(path)
            : await http.PostAsync(path, new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json"))).Content.ReadAsStringAsync());
        // One existing item of each kind: connecting must list exactly these, and removing
        // uploaded attributes must leave the old one.
        foreach (var kind in new[] { "products", "products/categories", "products/tags", "products/attributes" })
            await Shop(kind, new { name = "Old " + kind });
        var textures = FreshState().CurrentModelState.AllTextures;
        try
        {
            NewProject("Woo");
            var host = Host();
            // Not awaited: the command ends only when the export window closes, which is awaited
            // at the end of the test.
            var opening = Get<WooExportTabViewModel>().OpenWooExportCommand.ExecuteAsync(null);
            var window = await Opened<ProductExport>(host);
            var vm = (ProductExportViewModel)window.DataContext!;

            vm.AllTextures.Clear();
            foreach (var (group, items) in new[] { ("Color", new[] { "Red", "Blue" }), ("Finish", new[] { "Matte", "Gloss" }) })
                vm.AllTextures.Add(new AssignedTexture { Name = group, Features = { NiceName = group },
                    Textures = new(items.Select(i => new TextureItem { JustImageName = i, Path = i + ".png" })) });
            vm.ResetExportFormCommand.Execute(null);
            Assert.Equal(["Color:Red,Blue", "Finish:Matte,Gloss"], vm.CurrentWooConfig.Product.Attributes.Select(a => a.Name + ":" + string.Join(",", a.Terms.Select(t => t.Name))));
            vm.CurrentWooConfig.RestData = new RestData { WPUrl = $"http://127.0.0.1:{port}", WCSecretKey = "ck_test", WCSecret = "cs_test" };

            await vm.ConnectToRestCommand.ExecuteAsync(null);
            Assert.Equal(["Old products", "Old products/categories", "Old products/tags", "Old products/attributes"],
                new[] { vm.AllSiteProducts.Single().name, vm.AllSiteCategories.Single().name, vm.AllSiteTags.Single().name, vm.AllSiteAtributes.Single().name });

            vm.CurrentWooConfig.Product.Name = "Chair";
            vm.CurrentWooConfig.Product.RegPrice = 10;
            await vm.GenerateAllVariationsCommand.ExecuteAsync(null);
            // Variations run with the first attribute in the outer loop: 2 colours × 2 finishes =
            // 4.
            Assert.Equal(["Red / Matte", "Red / Gloss", "Blue / Matte", "Blue / Gloss"], vm.CurrentWooConfig.Product.Variations.Select(v => v.Name));

            var editing = vm.EditVariationCommand.ExecuteAsync(vm.CurrentWooConfig.Product.Variations[1]);
            var edit = (ProductVariationsViewModel)(await Opened<ProductVariations>(window)).DataContext!;
            edit.CurrentVariation!.SkuCode = "CH-RG";
            edit.CurrentVariation.RegularPrice = 15;
            edit.SaveVariationCommand.Execute(null);
            await editing;

            Assert.Empty(await Answering(() => vm.UploadProductToSiteCommand.ExecuteAsync(null)));
            var product = (await Shop("products?search=Chair")).Single();
            Assert.Equal("variable", (string)product["type"]!);
            // Product attributes refer to ids, so the ids are mapped to names to compare them.
            var attributes = (await Shop("products/attributes")).ToDictionary(a => (int)a["id"]!, a => (string)a["name"]!);
            Assert.Equal(["Color:Red,Blue", "Finish:Matte,Gloss"], product["attributes"]!.Select(a => attributes[(int)a["id"]!] + ":" + string.Join(",", a["options"]!)));
            Assert.Equal(["Matte", "Gloss"], (await Shop($"products/attributes/{attributes.Single(a => a.Value == "Finish").Key}/terms")).Select(t => (string)t["name"]!));
            var variations = await Shop($"products/{product["id"]}/variations");
            Assert.Equal(4, variations.Count());
            var edited = variations.Single(v => (string?)v["sku"] == "CH-RG");
            // The shop returns the regular price as a string, hence "15".
            Assert.Equal(("15", "Red,Gloss"), ((string)edited["regular_price"]!, string.Join(",", edited["attributes"]!.Select(a => (string)a["option"]!))));

            await vm.RemoveAllUploadedAttrCommand.ExecuteAsync(null);
            // Only attributes this upload created are removed, both on the shop and in the listed
            // ones.
            Assert.Equal(["Old products/attributes"], (await Shop("products/attributes")).Select(a => (string)a["name"]!));
            Assert.Equal(["Old products/attributes"], vm.AllSiteAtributes.Select(a => a.name));

            vm.CurrentWooConfig.RestData.WCSecretKey = "ck_wrong";
            var texts = await Answering(() => vm.ConnectToRestCommand.ExecuteAsync(null), "Ok");
            // The stub's own error text follows the app's message on a new line.
            Assert.Equal("Could not connect to the shop.\nSorry, the consumer key or secret is not valid.", texts.Single());
            vm.CloseWindowCommand.Execute(null);
            await opening;
        }
        finally
        {
            textures.Clear();
            await Stop(shop);
        }
    }

    [AvaloniaFact]
    public async Task Bulk_TwoModels_TwoProjectsWithCheckedSections_EachItsModelCamerasAndUsdz_BadModelSkipped()
    {
        var window = OpenMain();
        var state = FreshState();
        var src = Directory.CreateTempSubdirectory("aldeza-models-").FullName;
        var bulk = Directory.CreateTempSubdirectory("aldeza-bulk-").FullName;
        var tri = JObject.Parse(File.ReadAllText(WriteGltf(src)));
        tri["cameras"] = JArray.Parse("""[{"name":"Front","type":"perspective","perspective":{"yfov":0.8,"znear":0.1}}]""");
        File.WriteAllText(Path.Combine(src, "tri.gltf"), tri.ToString());
        // An unreadable model must be reported and skipped while the others are still exported.
        File.WriteAllText(Path.Combine(src, "bad.fbx"), "not a model");
        var project = NewProject("Current");
        var vm = Get<BulkExportViewModel>();
        // Defaults, so finally can restore something even if the wait below fails before the real
        // values are read.
        var (node, packages) = (false, "rbFromCdn");
        try
        {
            await Until(() => Get<ProjectSetupViewModel>().IsNodeInstalled, 5);
            (node, packages) = (state.CurrentProjectConfig.UseNodeServer, state.CurrentProjectConfig.UseCdnOrNpm);
            state.CurrentProjectConfig.UseNodeServer = true;
            WebViewProvider.SetServerAddress("http://localhost:3000/"); // the project's preview on its Node server
            await Answering(async () =>
            {
                state.CurrentProjectConfig.UseCdnOrNpm = "rbFromNpm";
                // Switching to NPM installs packages into the open project. The wait is skipped
                // when the setting was NPM already, since nothing changes then.
                await Until(() => packages == "rbFromNpm" || File.Exists(Path.Combine(project.FullPath, "node_modules/three/package.json")));
            }, "Ok");
            await UseNpm(); // the open project's page too when the setting was NPM already
            // With an empty list, Export All must only ask for models.
            vm.BulkRemoveAllCommand.Execute(null);
            Assert.Equal(["Please import your 3d models."], await Answering(() => vm.BulkExportAllCommand.ExecuteAsync(null), "Ok"));

            Picker.Next.Enqueue([bulk]);
            await vm.PickBulkRootCommand.ExecuteAsync(null);
            Picker.Next.Enqueue([Path.Combine(src, "tri.gltf"), WriteObj(src), Path.Combine(src, "bad.fbx")]);
            await vm.BulkLoadCommand.ExecuteAsync(null);
            // A light is added with light setup excluded; no exported lights.js may contain it.
            vm.BulkExportConfig.IncludeLightSetup = false;
            state.CurrentLightsConfig.AllLights.Add(new PointLight { Name = "BulkKey" });
            var tabs = window.GetVisualDescendants().OfType<TabControl>().Single();
            tabs.SelectedItem = tabs.Items.OfType<TabItem>().Single(t => (string)t.Header! == "Bulk Export");
            Dispatcher.UIThread.RunJobs();
            // The button is pressed through the tab's view so its binding is exercised, not just
            // the command.
            var export = window.GetVisualDescendants().OfType<Button>().Single(b => (string?)b.Content == "Export All");
            Assert.Same(vm, export.DataContext);
            // The open project's model state is not touched (its change handler reloads the preview and records undo).
            var model = state.CurrentModelState;
            int modelChanges = 0;
            model.PropertyChanged += (_, _) => modelChanges++;
            var web = window.FindControl<NativeWebView>("WebViewControl")!;
            var errors = new List<string>();
            web.ConsoleMessage += (_, e) => { if (e.Level == "error") errors.Add(e.Message); };
            var texts = await Answering(() => ((IAsyncRelayCommand)export.Command!).ExecuteAsync(null), "Ok");
            Assert.Contains("Cannot read file from disk", texts.Single());
            Assert.Same(model, state.CurrentModelState);
            Assert.Equal(0, modelChanges);
            // After the bulk export the preview must still be the project's page on the Node
            // server, with a scene.
            await Until(async () => await web.InvokeScript("String(location.href === 'http://localhost:3000/' && !!window.app?.scene)") == "true");
            Assert.Empty(errors);

            // The bad model leaves no folder behind.
            Assert.Equal(["box", "tri"], Directory.GetDirectories(bulk).Select(Path.GetFileName).Order());
            foreach (var (name, file, cameras) in new[] { ("tri", "tri.gltf", true), ("box", "box.obj", false) })
            {
                var dir = Path.Combine(bulk, name);
                Assert.True(File.Exists(Path.Combine(dir, "assets/model", file)));
                Assert.Contains("assets/model/" + file, File.ReadAllText(Path.Combine(dir, "js/App/model.js")));
                Assert.Equal(cameras, File.ReadAllText(Path.Combine(dir, "js/MainApp.js")).Contains("sceneCam.fov"));
                Assert.DoesNotContain("BulkKey", File.ReadAllText(Path.Combine(dir, "js/App/lights.js")));
                Assert.True(File.Exists(Path.Combine(dir, "node_modules/three/package.json")));
                Assert.True(new FileInfo(Path.Combine(dir, "assets/model", name + ".usdz")).Length > 0, name + ".usdz");
            }
            // The OBJ's texture is copied with it.
            Assert.True(File.Exists(Path.Combine(bulk, "box/assets/model/wood.png")));
            Assert.Same(project, Get<IProjectCreator>().CurrentProject);
        }
        finally
        {
            state.CurrentLightsConfig.AllLights.Clear();
            vm.BulkRemoveAllCommand.Execute(null);
            vm.BulkExportConfig.IncludeLightSetup = true;
            state.CurrentProjectConfig.UseCdnOrNpm = packages;
            state.CurrentProjectConfig.UseNodeServer = node;
            await Close(window);
        }
    }

    /// <summary>
    /// Selects a tab by header and pumps jobs so its content exists before it is returned.
    /// </summary>
    private static T OnTab<T>(Window window, string header) where T : Control
    {
        var tabs = window.GetVisualDescendants().OfType<TabControl>().Single();
        tabs.SelectedItem = tabs.Items.OfType<TabItem>().Single(t => (string)t.Header! == header);
        Dispatcher.UIThread.RunJobs();
        return (T)((TabItem)tabs.SelectedItem).Content!;
    }

    [AvaloniaFact]
    public async Task Ftp_TwoFieldsEditedTogether_UndoneOneByOne_UndoAndRedoButtonsFollowTheHistory()
    {
        var window = OpenMain();
        var ftp = Get<FTPSetupViewModel>().CurrentFtpConfig;
        var (host, port) = (ftp.FtpHost, ftp.FtpPort);
        try
        {
            var view = OnTab<UserControls.FtpSetup>(window, "FTP");
            Button Named(string content) => view.GetVisualDescendants().OfType<Button>().Single(b => b.Content as string == content);
            view.FindControl<TextBox>("FtpHost")!.Text = "ftp.example.com";
            view.FindControl<NumericUpDown>("FtpPort")!.Value = port + 21;
            // About 0.5 s of pumped jobs lets both edits settle into the history before the
            // buttons are checked. The port was edited last, so the first undo reverts only the
            // port.
            for (int i = 0; i < 25; i++) { Dispatcher.UIThread.RunJobs(); await Task.Delay(20); }
            // Nothing has been undone yet, so there is nothing to redo.
            Assert.False(Named("Redo").IsEffectivelyEnabled);
            await Click(Named("Undo"));
            Assert.Equal(("ftp.example.com", port), (ftp.FtpHost, ftp.FtpPort));
            Assert.True(Named("Redo").IsEffectivelyEnabled);
            await Click(Named("Undo"));
            Assert.Equal((host, port), (ftp.FtpHost, ftp.FtpPort));
            await Click(Named("Redo"));
            await Click(Named("Redo"));
            Assert.Equal(("ftp.example.com", port + 21), (ftp.FtpHost, ftp.FtpPort));
            Assert.False(Named("Redo").IsEffectivelyEnabled);
        }
        finally
        {
            (ftp.FtpHost, ftp.FtpPort) = (host, port);
            await Close(window);
        }
    }

    [AvaloniaFact]
    public async Task Bulk_ALoadedProjectSetsTheFolderAndBrowse_AFailedExportIsReportedAndEndsBusy()
    {
        var window = OpenMain();
        var state = FreshState();
        var project = NewProject("BulkLoad");
        var vm = Get<BulkExportViewModel>();
        var (root, src) = (TempDir(), TempDir());
        var file = Path.Combine(project.FullPath, "BulkLoad.3proj");
        try
        {
            var view = OnTab<UserControls.BulkExport>(window, "Bulk Export");
            // A project saved without the Node server, in another root folder: its root is the export folder.
            var own = state.CurrentProjectConfig;
            // A config is swapped in only to be saved into the file; the open project gets its own
            // back before loading.
            state.CurrentProjectConfig = new ProjectConfig { UseNodeServer = false, ProjectRootFolder = root };
            ProjectPersistence.SaveProject(state, file);
            state.CurrentProjectConfig = own;
            await Get<ProjectSetupViewModel>().LoadProjectInternalAsync(file);
            Dispatcher.UIThread.RunJobs();
            Assert.Equal(root, view.FindControl<TextBox>("BulkExportFolder")!.Text);
            Assert.False(view.GetVisualDescendants().OfType<Button>().Single(b => b.Content as string == "Browse").IsEffectivelyEnabled);

            // The folder holds a file named as the model's project would be.
            File.WriteAllText(Path.Combine(root, "tri"), "");
            // One model in the list, whose project folder name is taken by a file.
            vm.BulkRemoveAllCommand.Execute(null);
            Picker.Next.Enqueue([WriteGltf(src)]);
            await vm.BulkLoadCommand.ExecuteAsync(null);
            Assert.StartsWith("Bulk export failed.", (await Answering(() => vm.BulkExportAllCommand.ExecuteAsync(null), "Ok")).Single());
            // A failed export must still end the busy state.
            Assert.False(state.IsBusy);
        }
        finally
        {
            vm.BulkRemoveAllCommand.Execute(null);
            await Close(window);
        }
    }

    [AvaloniaFact]
    public async Task Woo_SavedProfilesKeepTheirCredentials_UnsavedVariationEditsAreDropped_ClosedQuestionKeepsVariations()
    {
        var textures = FreshState().CurrentModelState.AllTextures;
        NewProject("WooForm");
        var host = Host();
        var opening = Get<WooExportTabViewModel>().OpenWooExportCommand.ExecuteAsync(null);
        var window = await Opened<ProductExport>(host);
        var vm = (ProductExportViewModel)window.DataContext!;
        var settingsWas = SettingsManager.Instance.GetRestData();
        try
        {
            // A profile saved, then the form filled for another one: the first keeps its own credentials.
            foreach (var (field, value) in new[] { ("WPUrl", "http://shop-a"), ("WPUserName", "a"), ("WPPassword", "a"), ("WCSecretKey", "ck_a"), ("WCSecret", "cs_a") })
                window.FindControl<TextBox>(field)!.Text = value;
            vm.CurrentWooConfig.RestPreset.PresetName = "Shop A";
            await vm.SaveProfileCommand.ExecuteAsync(null);
            window.FindControl<TextBox>("WPUrl")!.Text = "http://shop-b";
            vm.CurrentWooConfig.RestPreset.PresetName = "Shop B";
            await vm.SaveProfileCommand.ExecuteAsync(null);
            // Selecting Shop A loads its fields again. Shop B kept ck_a because only its URL was
            // typed.
            vm.SelectedRestProfile = "Shop A";
            window.FindControl<TextBox>("WCSecretKey")!.Text = "ck_c";
            vm.CurrentWooConfig.RestPreset.PresetName = "Shop C";
            await vm.SaveProfileCommand.ExecuteAsync(null);
            var saved = RestDataStorageService.Load();
            Assert.Equal(("http://shop-a", "ck_a"), (saved["Shop A"].WPUrl, saved["Shop A"].WCSecretKey));
            Assert.Equal(("http://shop-b", "ck_a"), (saved["Shop B"].WPUrl, saved["Shop B"].WCSecretKey));
            Assert.Equal(("http://shop-a", "ck_c"), (saved["Shop C"].WPUrl, saved["Shop C"].WCSecretKey));
            // So do the credentials kept in the settings.
            await Answering(() => vm.SaveMainRestDataCommand.ExecuteAsync(null), "Ok");
            // Typing after saving must not change the credentials kept in the settings.
            window.FindControl<TextBox>("WPUrl")!.Text = "http://shop-d";
            Assert.Equal("http://shop-a", SettingsManager.Instance.GetRestData().WPUrl);

            vm.AllTextures.Clear();
            vm.AllTextures.Add(new AssignedTexture { Name = "Color", Features = { NiceName = "Color" },
                Textures = new(new[] { "Red", "Blue" }.Select(i => new TextureItem { JustImageName = i, Path = i + ".png" })) });
            vm.ResetExportFormCommand.Execute(null);
            await vm.GenerateAllVariationsCommand.ExecuteAsync(null);
            var variations = vm.CurrentWooConfig.Product.Variations;

            // An edit closed without saving, or refused for its sale price, leaves the variation as it was.
            async Task<ProductVariationsViewModel> Edit(int index)
            {
                // The command is discarded here because Opened waits for the window instead, and
                // the variation window closes before the next edit.
                _ = vm.EditVariationCommand.ExecuteAsync(variations[index]);
                return (ProductVariationsViewModel)(await Opened<ProductVariations>(window)).DataContext!;
            }
            var edit = await Edit(0);
            edit.CurrentVariation!.RegularPrice = 20;
            // Closed without saving, the variation keeps its old price of 0.
            edit.CloseVarWindowCommand.Execute(null);
            Assert.Equal(0, variations[0].RegularPrice);
            edit = await Edit(0);
            (edit.CurrentVariation!.RegularPrice, edit.CurrentVariation.SalePrice) = (5, 8);
            Assert.Equal("Sale price must be smaller than regular price.",
                (await Answering(async () => { edit.SaveVariationCommand.Execute(null); await Task.Delay(300); }, "Ok")).Single());
            edit.CloseVarWindowCommand.Execute(null);
            Assert.Equal((0, 0), (variations[0].RegularPrice, variations[0].SalePrice));
            edit = await Edit(0);
            edit.CurrentVariation!.RegularPrice = 20;
            edit.SaveVariationCommand.Execute(null);
            Assert.Equal(20, variations[0].RegularPrice);

            // The question whether to generate them anew closed without an answer: the variations stay.
            var generating = vm.GenerateAllVariationsCommand.ExecuteAsync(null);
            MsBox.Avalonia.MessageBoxWindow? box = null;
            await Until(() => (box = host.OwnedWindows.OfType<MsBox.Avalonia.MessageBoxWindow>().FirstOrDefault()) != null);
            box!.Close();
            await generating;
            Assert.Equal(20, variations[0].RegularPrice);
        }
        finally
        {
            foreach (var name in new[] { "Shop A", "Shop B", "Shop C" })
                vm.DeleteProfileCommand.Execute(name);
            SettingsManager.Instance.SaveRestData(settingsWas);
            textures.Clear();
            vm.CloseWindowCommand.Execute(null);
            await opening;
        }
    }
}
