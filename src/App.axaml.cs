using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;
using AldeZa.Helpers;
using AldeZa.Services;
using AldeZa.ViewModels;
using AldeZa.Views;
using Microsoft.Extensions.DependencyInjection;

namespace AldeZa;

public partial class App : Application
{
    /// <summary>
    /// Null until ConfigureServices runs at framework start; resolving anything earlier fails.
    /// </summary>
    public static IServiceProvider Services { get; private set; } = null!;

    /// <summary>The main window once the licence check has passed.</summary>
    public static Window? MainWindow { get; set; }

    /// <summary>The window dialogs belong to: the active one, else the main window, else the last opened.</summary>
    public static Window? TopLevelWindow =>
        (Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.Windows is { Count: > 0 } windows
            ? windows.FirstOrDefault(w => w.IsActive) ?? MainWindow ?? windows[^1]
            : MainWindow;

    /// <summary>The top level pickers, clipboard and launcher work through.</summary>
    public static TopLevel? TopLevel => TopLevelWindow;

    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    /// <summary>
    /// Every service is a singleton of this provider. Calling this again builds a new provider and
    /// replaces Services, while instances resolved earlier stay with the old one.
    /// </summary>
    public static void ConfigureServices()
    {
        var services = new ServiceCollection();
        services.AddSingleton<AppState>();
        services.AddSingleton<IProjectCreator, ProjectCreator>();
        services.AddSingleton<IHtmlCreator, HtmlCreator>();
        services.AddSingleton<ISceneCreator, SceneCreator>();
        services.AddSingleton<ILightsCreator, LightsCreator>();
        services.AddSingleton<ICameraCreator, CameraCreator>();
        services.AddSingleton<ICamPoiCreator, CamPoiCreator>();
        services.AddSingleton<INavigationCreator, NavigationCreator>();
        services.AddSingleton<IPostProcessingCreator, PostProcessingCreator>();
        services.AddSingleton<IObjectCreator, ObjectCreator>();
        services.AddSingleton<IProjectUpdate, ProjectUpdate>();
        services.AddSingleton<IProgressService, ProgressService>();
        services.AddSingleton<IProductExportService, ProductExportService>();
        services.AddSingleton<IBulkExportService, BulkExportService>();
        services.AddSingleton<NodeJsChecker>();
        services.AddSingleton<ObjectLoader>();
        // View models are singletons: each publishes its configuration into AppState, and the
        // main window wires events on the instance it resolves.
        services.AddSingleton<ProjectSetupViewModel>();
        services.AddSingleton<ModelMaterialsViewModel>();
        services.AddSingleton<CameraPointsViewModel>();
        services.AddSingleton<CameraViewModel>();
        services.AddSingleton<LightsControlViewModel>();
        services.AddSingleton<LightsViewModel>();
        services.AddSingleton<PostProcessingViewModel>();
        services.AddSingleton<SceneSetupViewModel>();
        services.AddSingleton<OrbitControlsViewModel>();
        services.AddSingleton<HTMLSetupViewModel>();
        services.AddSingleton<FTPSetupViewModel>();
        services.AddSingleton<ProductExportViewModel>();
        services.AddSingleton<BulkExportViewModel>();
        services.AddSingleton<WooExportTabViewModel>();
        services.AddSingleton<MainWindowViewModel>();
        Services = services.BuildServiceProvider();
    }

    /// <summary>
    /// Anything but "Light" or "Dark", "System" included, follows the platform's theme. Without a
    /// current application nothing changes.
    /// </summary>
    public static void ApplyTheme(string theme)
    {
        if (Current == null) return;
        Current.RequestedThemeVariant = theme switch
        {
            "Light" => ThemeVariant.Light,
            "Dark" => ThemeVariant.Dark,
            _ => ThemeVariant.Default
        };
    }

    public override async void OnFrameworkInitializationCompleted()
    {
        // Services and theme are set up before any window is created.
        ConfigureServices();
        ApplyTheme(SettingsManager.CurrentSettings.UserSettings.Theme);

        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var vm = new LScreenViewModel();
            // Shown before the checks start, so the window is on screen while they run.
            var licence = ShowLicenceWindow(desktop, vm);

            await RunLicenceChecks(vm);
            // When the checks fail here the window stays open. Passing later inside it and then
            // closing it still opens the main window.
            if (vm.Checks)
                licence.Close();
        }

        // Reached only after the licence checks have finished.
        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>The licence window's checks: offline the stored licence is checked offline.</summary>
    public static async Task RunLicenceChecks(LScreenViewModel vm)
    {
        await vm.InitChecks();
        // InitChecks always runs first. Offline, the stored licence is checked offline. Online,
        // CheckLic runs only when Rwr.RrV("lx") is non-empty; otherwise Checks keeps whatever
        // InitChecks left.
        if (!await NetworkCheck.IsOnlineAsync())
            await vm.CheckOffline();
        else if (!string.IsNullOrEmpty(Rwr.RrV("lx")))
            await vm.CheckLic();
    }

    /// <summary>
    /// The licence window; when it closes with the checks passed, at start or inside the window
    /// (trial started, licence imported), the main window opens.
    /// </summary>
    public static LScreen ShowLicenceWindow(IClassicDesktopStyleApplicationLifetime desktop, LScreenViewModel vm)
    {
        var licence = new LScreen { DataContext = vm };
        // Subscribed before Show, so every close, at start or later, goes through this handler.
        licence.Closed += (_, _) =>
        {
            if (vm.Checks)
                OpenMainWindow(desktop);
        };
        licence.Show();
        return licence;
    }

    private static void OpenMainWindow(IClassicDesktopStyleApplicationLifetime desktop)
    {
        MainWindow = new MainWindow();
        desktop.MainWindow = MainWindow;
        // Program starts with OnExplicitShutdown, so closing the licence window does not end the
        // program before this window opens. From here on, closing the main window ends it.
        desktop.ShutdownMode = ShutdownMode.OnMainWindowClose;
        MainWindow.Show();
    }
}
