using System.IO;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AldeZa.Helpers;
using AldeZa.Services;
using AldeZa.Views;

namespace AldeZa.ViewModels;

/// <summary>
/// The main window: its menus forward to the tab view models, which it holds for the tabs'
/// DataContext.
/// </summary>
public partial class MainWindowViewModel : ViewModelBase
{
    private readonly AppState _appState;

    /// <summary>
    /// Raised only after OpenRecentFile has finished loading a project, never when the file is
    /// missing.
    /// </summary>
    public event Action? RequestReload;

    /// <summary>The preview's address: the one WebViewProvider holds.</summary>
    public static string ServerAddress => WebViewProvider.ServerAddress;

    public ProjectSetupViewModel ProjectSetup { get; }
    public ModelMaterialsViewModel ModelMaterials { get; }
    public SceneSetupViewModel SceneSetup { get; }
    public LightsViewModel Lights { get; }
    public CameraViewModel Camera { get; }
    public CameraPointsViewModel CameraPoints { get; }
    public OrbitControlsViewModel Navigation { get; }
    public HTMLSetupViewModel HtmlSetup { get; }
    public FTPSetupViewModel FtpSetup { get; }
    public WooExportTabViewModel WooExport { get; }
    public BulkExportViewModel BulkExport { get; }

    /// <summary>The tabs' view models in the order of the window's tabs.</summary>
    private object[] TabOrder => [ProjectSetup, ModelMaterials, SceneSetup, Lights, Camera, CameraPoints, Navigation, HtmlSetup, FtpSetup, WooExport, BulkExport];

    /// <summary>
    /// Index into TabOrder. A value of -1 or one past its end makes SelectedTab null, so Undo and
    /// Redo then do nothing.
    /// </summary>
    [ObservableProperty] private int selectedTabIndex;

    /// <summary>The selected tab's view model; Undo and Redo act on it.</summary>
    public object? SelectedTab => TabOrder.ElementAtOrDefault(SelectedTabIndex);

    // FTPSetupViewModel is built before WooExportTabViewModel opens ProductExportViewModel,
    // whose constructor reads the FTP config.
    public MainWindowViewModel(AppState appState, ProjectSetupViewModel projectSetup, ModelMaterialsViewModel modelMaterials,
        SceneSetupViewModel sceneSetup, CameraPointsViewModel cameraPoints, FTPSetupViewModel ftpSetup, WooExportTabViewModel wooExport, HTMLSetupViewModel htmlSetup,
        LightsViewModel lights, CameraViewModel camera, OrbitControlsViewModel navigation, BulkExportViewModel bulkExport)
    {
        _appState = appState;
        ProjectSetup = projectSetup;
        ModelMaterials = modelMaterials;
        SceneSetup = sceneSetup;
        CameraPoints = cameraPoints;
        Lights = lights;
        Camera = camera;
        Navigation = navigation;
        FtpSetup = ftpSetup;
        WooExport = wooExport;
        HtmlSetup = htmlSetup;
        BulkExport = bulkExport;
    }

    [RelayCommand]
    private async Task OpenRecentFile(string path)
    {
        // A missing file is dropped from the recent list so the menu stops offering it. No load is
        // tried and no reload is raised.
        if (!File.Exists(path))
        {
            SettingsManager.Instance.RemoveRecentFile(path);
            await DialogHelper.ShowMessage($"The project file {path} no longer exists. It was removed from the recent projects.", "File not found");
            return;
        }
        await ProjectSetup.LoadProjectInternalAsync(path);
        // Raised only after the load has completed, so listeners see the new project.
        RequestReload?.Invoke();
    }

    [RelayCommand]
    private Task NewProject() => ProjectSetup.ProjectCreateCommand.ExecuteAsync(null);

    [RelayCommand]
    private Task OpenProject() => ProjectSetup.LoadProjectCommand.ExecuteAsync(null);

    [RelayCommand]
    private Task SaveProject() => ProjectSetup.SaveProjectCommand.ExecuteAsync(null);

    [RelayCommand(CanExecute = nameof(CanSaveAs))]
    private Task SaveProjectAs() => ProjectSetup.SaveProjectAsCommand.ExecuteAsync(null);

    /// <summary>
    /// The menu item follows the project tab's own Save As state. Nothing here listens for changes,
    /// so CheckCansaveAs must be called when that state changes.
    /// </summary>
    private bool CanSaveAs() => ProjectSetup.SaveProjectAsCommand.CanExecute(null);

    /// <summary>
    /// Tabs that are not IUndoable ignore Undo and Redo.
    /// </summary>
    [RelayCommand]
    private void Undo() => (SelectedTab as IUndoable)?.UndoCommand.Execute(null);

    [RelayCommand]
    private void Redo() => (SelectedTab as IUndoable)?.RedoCommand.Execute(null);

    public void CheckCansaveAs() => SaveProjectAsCommand.NotifyCanExecuteChanged();

    /// <summary>
    /// Refreshes the selected tab's undo and redo state for the native menu. A tab without history
    /// is left alone.
    /// </summary>
    public void NativeMenuUndoRedo()
    {
        if (SelectedTab is not IUndoable tab) return;
        tab.UndoCommand.NotifyCanExecuteChanged();
        tab.RedoCommand.NotifyCanExecuteChanged();
    }

    /// <summary>Keeps the window size the resize handler stored.</summary>
    public void SaveWindowSize() => SettingsManager.Instance.Save();

    [RelayCommand]
    private async Task OpenSettings()
    {
        var vm = new UserSettingsConfigViewModel(_appState);
        var window = new UserSettingsConfig { DataContext = vm };
        // Lets the settings view model close its own window.
        vm.HostWindow = window;
        // Modal over the top-level window when there is one. Otherwise the window is modeless and
        // the command completes at once.
        if (App.TopLevelWindow is { } owner) await window.ShowDialog(owner); else window.Show();
    }

    [RelayCommand]
    private async Task OpenAbout()
    {
        var window = new AboutAldeZa { DataContext = new AboutAldeZaViewModel() };
        if (App.TopLevelWindow is { } owner) await window.ShowDialog(owner); else window.Show();
    }

    [RelayCommand]
    private async Task OpenLicence()
    {
        var vm = new LScreenViewModel();
        var window = new LScreen { DataContext = vm };
        // The window is shown before the checks run, and the command ends when the checks end, not
        // when the window closes.
        window.Show();
        await App.RunLicenceChecks(vm);
    }

    [RelayCommand]
    private Task CheckForUpdates() => UpdateChecker.CheckForUpdateAsync();

    [RelayCommand]
    private void Exit() => App.MainWindow?.Close();
}
