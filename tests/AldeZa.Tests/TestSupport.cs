using System.Diagnostics;
using System.Reflection;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using Avalonia.Controls;
using Avalonia.Controls.Platform;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using AldeZa.Models;
using AldeZa.Services;
using AldeZa.ViewModels;
using AldeZa.Views;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using MsBox.Avalonia;

namespace AldeZa.Tests;

/// <summary>Shared steps of the UI tests: a main window to own dialogs, dialog answers, new projects.</summary>
public static class TestSupport
{
    public static T Get<T>() where T : notnull => App.Services.GetRequiredService<T>();

    /// <summary>A shown window that dialogs belong to (App.MainWindow), as the program has.</summary>
    public static Window Host()
    {
        Picker.Register();
        if (App.MainWindow is { IsVisible: true } shown) return shown;
        var host = new Window { Width = 800, Height = 600 };
        host.Show();
        App.MainWindow = host;
        return host;
    }

    /// <summary>
    /// Runs the task, pressing the given buttons in the message boxes it opens, in order; returns
    /// the texts of the boxes. A box past the given answers fails the test.
    /// </summary>
    public static async Task<List<string>> Answering(Func<Task> action, params string[] buttons)
    {
        var host = Host();
        var texts = new List<string>();
        var task = action();
        var deadline = DateTime.UtcNow.AddSeconds(90);
        while (!task.IsCompleted && DateTime.UtcNow < deadline)
        {
            if (host.OwnedWindows.OfType<MessageBoxWindow>().FirstOrDefault() is { } box)
            {
                var panel = (StackPanel)box.Content!;
                texts.Add(((TextBlock)panel.Children[0]).Text!);
                Assert.True(texts.Count <= buttons.Length, "Unexpected message: " + texts[^1]);
                var button = ((StackPanel)panel.Children[1]).Children.OfType<Button>().Single(b => b.Name == buttons[texts.Count - 1]);
                button.RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Button.ClickEvent));
            }
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
        Assert.True(task.IsCompleted, "Timed out");
        await task;
        return texts;
    }

    /// <summary>Waits (pumping the UI) until the condition holds, at most the given seconds; fails when it does not.</summary>
    public static async Task Until(Func<Task<bool>> condition, int seconds = 30)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!await condition() && DateTime.UtcNow < deadline)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
        Assert.True(await condition(), "Timed out");
    }

    public static Task Until(Func<bool> condition, int seconds = 30) => Until(() => Task.FromResult(condition()), seconds);

    /// <summary>The main window as the program opens it once the licence check has passed.</summary>
    public static MainWindow OpenMain()
    {
        Picker.Register();
        var window = new MainWindow();
        App.MainWindow = window;
        window.Show();
        return window;
    }

    /// <summary>Closes the main window with no project open, ends the Node server; the next main window opens on the Project tab.</summary>
    public static async Task Close(Window window)
    {
        Get<MainWindowViewModel>().SelectedTabIndex = 0;
        Get<AppState>().ProjectInfo = null!;
        window.Close();
        await NodeServerManager.KillAllNodeJs();
    }

    /// <summary>Presses the button as its automation peer does (click event and command, when enabled); ends with the command's run.</summary>
    public static async Task Click(Button button)
    {
        ((IInvokeProvider)ControlAutomationPeer.CreatePeerForElement(button)).Invoke();
        await ((button.Command as IAsyncRelayCommand)?.ExecutionTask ?? Task.CompletedTask);
        Dispatcher.UIThread.RunJobs(); // the command's own end (its button enabled again)
    }

    public static Task Click(Control view, string name) => Click(view.FindControl<Button>(name)!);

    public static string TempDir() => Directory.CreateTempSubdirectory("aldeza-").FullName;

    /// <summary>Fills AppState's configurations as the view models' constructors do.</summary>
    public static AppState FreshState()
    {
        var state = Get<AppState>();
        state.CurrentProjectConfig ??= new ProjectConfig();
        state.CurrentSceneConfig ??= new SceneConfig();
        state.CurrentCameraConfig ??= new CameraConfig();
        state.CurrentLightsConfig ??= new LightConfig();
        state.CurrentCamPoiConfig ??= new CamPointConfig();
        state.CurrentNav ??= new Navigation();
        state.CurrentHtml ??= new HtmlConfig();
        state.CurrentPPConfig ??= new Composer();
        state.CurrentModelState ??= new ModelConfig();
        state.CurrentLoadedModel ??= new SceneRoot();
        state.CurrentFtpConfig ??= new MyFtpConfig();
        state.CurrentWooConfig ??= new MyWooConfig();
        state.CurrentBulkExportConfig ??= new BulkExportConfig();
        return state;
    }

    /// <summary>A new project from the web template in a temporary root.</summary>
    public static Project NewProject(string name = "Demo")
    {
        // The template's MainApp.js imports what a fresh state lists; an earlier test may have dropped some.
        FreshState().AllMainAppImports = new AppState().AllMainAppImports;
        var creator = Get<IProjectCreator>();
        creator.CheckAndCreateProject(name, Directory.CreateTempSubdirectory("aldeza-proj-").FullName);
        return creator.CurrentProject;
    }

    /// <summary>
    /// The project's page in NPM mode, written by the CDN/NPM switch (offline the packages come from
    /// node_modules.zip). The switch runs on a settings object of its own, so the Project tab's
    /// handlers (Node server, preview) stay out of it.
    /// </summary>
    public static async Task UseNpm()
    {
        var state = FreshState();
        var config = state.CurrentProjectConfig;
        state.CurrentProjectConfig = new ProjectConfig { UseCdnOrNpm = "rbFromNpm" };
        try { await Answering(() => Get<IHtmlCreator>().FromCdnOrNPM(), "Ok"); }
        finally { state.CurrentProjectConfig = config; }
    }

    public static string Read(Project project, string relative) => File.ReadAllText(Path.Combine(project.FullPath, relative));

    /// <summary>
    /// Serves the project with the Node server, shows its page in a web view until the script
    /// answers "true", and asserts that the page logged no console error.
    /// </summary>
    public static async Task AssertPageLoads(Project project, string readyScript)
    {
        var errors = new List<string>();
        await NodeServerManager.StartNodeServerAsync(project.FullPath);
        try
        {
            Assert.True(await WebViewProvider.WaitForServerAsync("http://localhost:3000/", 20, 250));
            var view = new NativeWebView();
            view.ConsoleMessage += (_, e) => { if (e.Level == "error") errors.Add(e.Message); };
            var window = new Window { Content = view, Width = 800, Height = 600 };
            window.Show();
            view.Navigate(new Uri("http://localhost:3000/"));
            string? ready = null;
            for (int i = 0; i < 100 && ready != "true"; i++)
            {
                await Task.Delay(200);
                ready = await view.InvokeScript(readyScript);
            }
            await Task.Delay(1000);
            window.Close();
            Assert.Equal("true", ready);
        }
        finally
        {
            await NodeServerManager.KillAllNodeJs();
        }
        Assert.True(errors.Count == 0, string.Join("\n", errors));
    }

    /// <summary>Each file parses as an ES module (node --check).</summary>
    public static async Task AssertModulesParse(Project project, params string[] files)
    {
        foreach (var file in files)
        {
            var check = Process.Start(new ProcessStartInfo("node", "--input-type=module --check") { RedirectStandardInput = true, RedirectStandardError = true })!;
            await check.StandardInput.WriteAsync(Read(project, file));
            check.StandardInput.Close();
            var error = await check.StandardError.ReadToEndAsync();
            await check.WaitForExitAsync();
            Assert.True(check.ExitCode == 0, file + ": " + error);
        }
    }

    /// <summary>A small glTF (one triangle, one material) with its buffer inline.</summary>
    public static string WriteGltf(string folder, string name = "tri.gltf")
    {
        var bytes = new byte[36];
        float[] v = [0, 0, 0, 1, 0, 0, 0, 1, 0];
        Buffer.BlockCopy(v, 0, bytes, 0, 36);
        var json = $$$"""
        {"asset":{"version":"2.0"},"scene":0,"scenes":[{"nodes":[0]}],
         "nodes":[{"name":"Tri","mesh":0}],
         "meshes":[{"name":"TriMesh","primitives":[{"attributes":{"POSITION":0},"material":0}]}],
         "materials":[{"name":"Red","pbrMetallicRoughness":{"baseColorFactor":[1,0,0,1]}}],
         "accessors":[{"bufferView":0,"componentType":5126,"count":3,"type":"VEC3","min":[0,0,0],"max":[1,1,0]}],
         "bufferViews":[{"buffer":0,"byteLength":36}],
         "buffers":[{"byteLength":36,"uri":"data:application/octet-stream;base64,{{{Convert.ToBase64String(bytes)}}}"}]}
        """;
        var path = Path.Combine(folder, name);
        File.WriteAllText(path, json);
        return path;
    }

    /// <summary>A small OBJ (a quad in two groups) with its MTL and one texture.</summary>
    public static string WriteObj(string folder, string name = "box.obj")
    {
        var baseName = Path.GetFileNameWithoutExtension(name);
        File.WriteAllBytes(Path.Combine(folder, "wood.png"), Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg=="));
        File.WriteAllText(Path.Combine(folder, baseName + ".mtl"), "newmtl Wood\nKd 1 1 1\nmap_Kd wood.png\nnewmtl Steel\nKd 0.5 0.5 0.5\n");
        File.WriteAllText(Path.Combine(folder, name),
            $"mtllib {baseName}.mtl\nv 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nvt 0 0\nvt 1 0\nvt 1 1\n" +
            "o Seat\nusemtl Wood\nf 1/1 2/2 3/3\no Leg\nusemtl Steel\nf 1 3 4\n");
        return Path.Combine(folder, name);
    }
}

/// <summary>
/// The file and folder pickers of the test run: each pick takes the next queued answer (paths;
/// none = cancelled). The storage interfaces are not implementable by user code, so a
/// DispatchProxy stands in for them.
/// </summary>
public class Picker : IStorageProviderFactory
{
    public static readonly Picker Instance = new();
    public static Queue<string[]> Next { get; } = new();
    private static bool _registered;

    public static void Register()
    {
        if (_registered) return;
        _registered = true;
        var locator = typeof(AvaloniaLocator).GetProperty("CurrentMutable", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)!.GetValue(null)!;
        var helper = locator.GetType().GetMethod("Bind", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!
            .MakeGenericMethod(typeof(IStorageProviderFactory)).Invoke(locator, null)!;
        helper.GetType().GetMethod("ToConstant")!.MakeGenericMethod(typeof(Picker)).Invoke(helper, [Instance]);
    }

    public IStorageProvider CreateProvider(TopLevel topLevel) => Proxy.Of<IStorageProvider>((m, _) => m.Name switch
    {
        "get_CanOpen" or "get_CanSave" or "get_CanPickFolder" => true,
        "OpenFilePickerAsync" => Task.FromResult<IReadOnlyList<IStorageFile>>(Take().Select(Item<IStorageFile>).ToList()),
        "OpenFolderPickerAsync" => Task.FromResult<IReadOnlyList<IStorageFolder>>(Take().Select(Item<IStorageFolder>).ToList()),
        "SaveFilePickerAsync" => Task.FromResult(Take().Select(Item<IStorageFile>).FirstOrDefault()),
        _ => m.ReturnType == typeof(Task<IStorageFolder?>) ? Task.FromResult<IStorageFolder?>(null)
            : m.ReturnType == typeof(Task<IStorageFile?>) ? Task.FromResult<IStorageFile?>(null)
            : m.ReturnType == typeof(Task<IStorageBookmarkFile?>) ? Task.FromResult<IStorageBookmarkFile?>(null)
            : m.ReturnType == typeof(Task<IStorageBookmarkFolder?>) ? Task.FromResult<IStorageBookmarkFolder?>(null) : null,
    });

    private static string[] Take() => Next.Count > 0 ? Next.Dequeue() : [];

    private static T Item<T>(string path) where T : class => Proxy.Of<T>((m, _) => m.Name switch
    {
        "get_Path" => new Uri(path),
        "get_Name" => System.IO.Path.GetFileName(path),
        "get_CanBookmark" => false,
        "OpenReadAsync" => Task.FromResult<Stream>(File.OpenRead(path)),
        "OpenWriteAsync" => Task.FromResult<Stream>(File.Create(path)),
        _ => null,
    });

    public class Proxy : DispatchProxy
    {
        private Func<MethodInfo, object?[], object?> _handler = (_, _) => null;
        public static T Of<T>(Func<MethodInfo, object?[], object?> handler) where T : class
        {
            var proxy = DispatchProxy.Create<T, Proxy>();
            ((Proxy)(object)proxy)._handler = handler;
            return proxy;
        }
        protected override object? Invoke(MethodInfo? m, object?[]? a) => _handler(m!, a ?? []);
    }
}
