/*
 * Holds the project setup screen's state and commands around one ProjectConfig instance that it
 * shares with AppState. Edits to that config go through PropertyChanging, then PropertyChanged,
 * then AddToHistoryWhenChanged, which debounces a burst of edits into one PropertyChange entry in
 * the undo/redo history. Undo and redo write values back through reflection while _suppressHistory
 * is set, so those writes do not open new bursts. Some config changes have side effects through
 * WebViewProvider and NodeServerManager: switching the Node server, changing the server address,
 * or switching between CDN and NPM. Preview reloads and navigations are passed to listeners
 * through the RequestReload and RequestNavigate events. The create, save, save-as, load and
 * view-files commands read and update AppState and the project creator, and loading can re-resolve
 * assets when the project folder has moved.
 */
#region

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AldeZa.Helpers;
using AldeZa.Models;
using AldeZa.Services;
using MsBox.Avalonia.Enums;

#endregion

namespace AldeZa.ViewModels;

public partial class ProjectSetupViewModel : ViewModelBase, IUndoable
{
    // Undo/Redo
    private readonly UndoRedoClass<PropertyChange> _history = new();
    private readonly IProjectCreator _projectCreator;
    private readonly IProjectUpdate _projectUpdate;
    private readonly IHtmlCreator _htmlCreator;
    private readonly AppState _appState;
    /// <summary>
    /// Each recorded change replaces this timer with a new one, so only the tick of the newest
    /// timer records the burst.
    /// </summary>
    private DispatcherTimer _debounceTimer;
    /// <summary>
    /// True while a burst opened by PropertyChanging has not yet been pushed to the history or
    /// dropped.
    /// </summary>
    private bool _isDragging;
    /// <summary>
    /// The value of _pendingProperty before the burst began. It is reset to null when a burst ends,
    /// and PushPropertyChange drops entries whose old value is null.
    /// </summary>
    private object _pendingOldValue;
    /// <summary>
    /// Name of the property whose burst is open. AddToHistoryWhenChanged ignores changes to any
    /// other property. It is not cleared when a burst ends.
    /// </summary>
    private string _pendingProperty;
    /// <summary>
    /// Set while InitializeAsync writes the detected Node state and while undo or redo applies a
    /// value, so those writes are not captured as new bursts.
    /// </summary>
    private bool _suppressHistory;
    /// <summary>
    /// Set to true once a project has been created or loaded.
    /// </summary>
    [ObservableProperty]
    private bool useCdnEnabled = false;

    [ObservableProperty]
    private bool isNodeInstalled = false;

    /// <summary>
    /// The same instance is stored in AppState.CurrentProjectConfig. The change handlers are
    /// attached to whichever instance this field holds, and SyncFromAppState can replace it.
    /// </summary>
    [ObservableProperty] private ProjectConfig currentProjConfig = new();
    private readonly NodeJsChecker _checker;

    [ObservableProperty] private bool isIncExcExpanded = true;
    /// <summary>
    /// Raised by RefreshPreview; the invoke is null-conditional, so with no subscriber nothing
    /// happens.
    /// </summary>
    public event Action RequestReload;
    /// <summary>
    /// Raised by NavigatePreview, which runs after the server address may have changed.
    /// </summary>
    public event Action RequestNavigate;
    
    public IRelayCommand UndoCommand { get; }
    public IRelayCommand RedoCommand { get; }

    /// <summary>
    /// Computed from two inputs, so it has no change notification of its own. OnPropertyChanged is
    /// raised by hand after Node detection, project creation and project load. Example: with Node
    /// installed and no project path, it is true; once a project path exists, it is false.
    /// </summary>
    public bool IsNodeToggleEnabled => IsNodeInstalled && string.IsNullOrEmpty(_projectCreator.CurrentProject?.FullPath);
    
    public IRelayCommand ViewFilesCommand { get; }

    public ProjectSetupViewModel(IProjectCreator projectCreator, NodeJsChecker checker, AppState appState, IProjectUpdate projectUpdate, IHtmlCreator htmlCreator)
    { 
        // CanOpenViewFiles is re-queried through NotifyCanExecuteChanged after every config change
        // and after a root folder is picked.
        ViewFilesCommand = new RelayCommand(ViewFiles, CanOpenViewFiles);
        _projectCreator = projectCreator;
        _projectUpdate = projectUpdate;
        _htmlCreator = htmlCreator;
        _checker = checker;
        _appState = appState;

        // when we load, refresh the ProjectSetupViewModel
        _appState.ProjectLoaded += SyncFromAppState;

        //If we have the default settings, then lets try and keep these settings.
        UserSettingsMapper.ApplyToProject(SettingsManager.CurrentSettings.UserSettings, CurrentProjConfig);
        
        // Initialize
        UndoCommand = new RelayCommand(() => _history.Undo(), () => _history.CanUndo());
        RedoCommand = new RelayCommand(() => _history.Redo(), () => _history.CanRedo());
        // The history hands the current item to these handlers, and they write the stored value
        // back into the config.
        _history.UndoHappened += OnUndo;
        _history.RedoHappened += OnRedo;
        // hook into config changes
        CurrentProjConfig.PropertyChanging += CurrentProjConfig_PropertyChanging;
        CurrentProjConfig.PropertyChanged += CurrentProjConfig_PropertyChanged;
        // Publishes this instance so AppState and this view model edit the same object.
        _appState.CurrentProjectConfig = CurrentProjConfig;
        // Not awaited, so the constructor returns before Node detection finishes, and
        // IsNodeInstalled stays false until then.
        InitializeAsync();
    }

    /// <summary>
    /// Adopts AppState's config instance when AppState raises ProjectLoaded, creating and
    /// publishing a fresh one if AppState holds none.
    /// </summary>
    private void SyncFromAppState()
    {
        // point VM at the same ProjectConfig instance that AppState holds
        if(_appState.CurrentProjectConfig != null)
            CurrentProjConfig = _appState.CurrentProjectConfig;
        else
        {
            // This fresh config does not get the user-setting defaults that the constructor
            // applies.
            CurrentProjConfig = new ProjectConfig();
            _appState.CurrentProjectConfig = CurrentProjConfig;
        }

        // Removing before adding leaves exactly one subscription when the same instance is synced
        // again. Otherwise each ProjectLoaded would add another handler, and every side effect
        // would run once more per load.
        CurrentProjConfig.PropertyChanging -= CurrentProjConfig_PropertyChanging;
        CurrentProjConfig.PropertyChanging += CurrentProjConfig_PropertyChanging;
        
        CurrentProjConfig.PropertyChanged -= CurrentProjConfig_PropertyChanged;
        CurrentProjConfig.PropertyChanged += CurrentProjConfig_PropertyChanged;
    }

    private async Task InitializeAsync()
    {
        // Suppression keeps the detected UseNodeServer value from becoming an undoable edit.
        // PropertyChanged still fires for it.
        _suppressHistory = true;
        IsNodeInstalled = await NodeJsChecker.NodeInstalledAsync();
        // The Node server option defaults to whether Node was found.
        CurrentProjConfig.UseNodeServer = IsNodeInstalled;
        _appState.CurrentProjectConfig = CurrentProjConfig;
        _suppressHistory = false;
        // IsNodeToggleEnabled depends on IsNodeInstalled, so it is re-announced here after the
        // await.
        OnPropertyChanged(nameof(IsNodeToggleEnabled));
    }

    /// <summary>
    /// Side effects run per property: a CDN/NPM switch rewrites the page, a new server address
    /// reloads the preview, and toggling the Node server starts or kills it. Every change but a
    /// refused CDN/NPM switch, including ones applied by undo or redo, then reaches the history
    /// hook at the end.
    /// </summary>
    private async void CurrentProjConfig_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Properties are matched by name strings, so renaming a ProjectConfig property silently
        // disables its branch.
        if (e.PropertyName == "UseCdnOrNpm")
        {
            // Without a project path the switch is refused. Only the open history burst is
            // dropped; the value itself is not reset here.
            if (string.IsNullOrEmpty(_projectCreator.CurrentProject.FullPath))
            {
                await DialogHelper.ShowMessage("Please create project first.", "Project not created");
                // The refused switch ends its history burst, so it leaves no entry behind.
                _isDragging = false;
                _pendingOldValue = null;
                return;
            }

            if (CurrentProjConfig.UseNodeServer == false)
            {
                await DialogHelper.ShowMessage("This option can be used only if your project running on node server.",
                    "Node Status");
                // The handler is detached while the value is forced back, so the reset does not
                // re-enter this branch and show the dialog again. PropertyChanging still fires for
                // it, but it is ignored because the UseCdnOrNpm burst is already open.
                CurrentProjConfig.PropertyChanged -= CurrentProjConfig_PropertyChanged;
                CurrentProjConfig.UseCdnOrNpm = "rbFromCdn";
                CurrentProjConfig.PropertyChanged += CurrentProjConfig_PropertyChanged;
                _isDragging = false;
                _pendingOldValue = null;
                return;
            }
            //If we are running our project from node server, we have this option to use NMP version or this other cdn version.

            await _htmlCreator.FromCdnOrNPM();
            // Reloads only after the page rewrite has been awaited, so the preview shows the
            // rewritten page.
            RefreshPreview();
        }
        else if (e.PropertyName == "ServerAddress")
        {
            // Any new address, typed by the user or assigned from the UseNodeServer branch below,
            // is pushed to the preview and reloaded.
            WebViewProvider.SetServerAddress(CurrentProjConfig.ServerAddress);
            RefreshPreview();
        }
        else if (e.PropertyName == "UseNodeServer" && !string.IsNullOrEmpty(_projectCreator.CurrentProject.FullPath))
        {
            if (CurrentProjConfig.UseNodeServer == false)
            {
                // Once Node processes are killed, the preview falls back to the address held in
                // the config.
                await NodeServerManager.KillAllNodeJs();
                WebViewProvider.SetServerAddress(CurrentProjConfig.ServerAddress);
            }
            else
            {
                await NodeServerManager.StartNodeServerAsync(_projectCreator.CurrentProject.FullPath);
                // Waits until the started server answers at the fixed local address. If it never
                // answers, the configured address is used instead.
                bool isServerReady =
                    await WebViewProvider.WaitForServerAsync("http://localhost:3000/", 10, 500);
                
                if (isServerReady)
                {
                    WebViewProvider.SetServerAddress("http://localhost:3000/");
                }
                else
                {
                    WebViewProvider.SetServerAddress(CurrentProjConfig.ServerAddress);
                }
            }

            // Switched off, the preview goes back to the project's own address. Switched on, the
            // address WebViewProvider ended up using is assigned to ServerAddress, which raises
            // PropertyChanged again and goes through the ServerAddress branch, which refreshes
            // the preview with it.
            CurrentProjConfig.ServerAddress = WebViewProvider.ServerAddress;
            // Navigates after ServerAddress has been synced, so the preview goes to the final
            // address.
            NavigatePreview();
        }

        // Any config change may alter ProjectRootFolder or the project path, which
        // CanOpenViewFiles reads.
        ViewFilesCommand.NotifyCanExecuteChanged();
        
        // In branches that await, this runs only after the side effects finish, which can be after
        // later changes have already arrived.
        AddToHistoryWhenChanged(sender, e);
    }

    /// <summary>
    /// Collapses a burst of changes into one history entry. PropertyChanging captures the old value
    /// only on the first change of a burst. Each later change restarts a 400 ms timer, and the tick
    /// records the first old value and the newest value. Example: a slider moving 1→2→3→4 within
    /// 400 ms gives a single entry, 1→4. Only the property whose old value was captured is
    /// recorded, so an entry never pairs one property's name with another's value.
    /// </summary>
    private async void AddToHistoryWhenChanged(object sender, PropertyChangedEventArgs e)
    {
        // While suppressed, or for a property other than the open burst's, nothing is recorded.
        // The pending burst keeps its own timer.
        if (_suppressHistory || e.PropertyName != _pendingProperty) return;

        var proj = sender as ProjectConfig;
        if (proj == null || string.IsNullOrEmpty(e.PropertyName))
            return;

        // Reflection by property name lets every ProjectConfig property share this code without
        // per-property handling.
        var prop = proj.GetType().GetProperty(e.PropertyName);
        if (prop == null)
            return;

        var newValue = prop.GetValue(proj);

        // jeżeli nic naprawdę się nie zmieniło – wychodzimy
        if (_pendingOldValue != null && Equals(_pendingOldValue, newValue))
        {
            // The value went back to where the burst began, for example 1→2→1. The timer is
            // stopped and the burst dropped, so no entry is made.
            _debounceTimer?.Stop();
            _isDragging = false;
            _pendingOldValue = null;
            return;
        }

        // Jeżeli wartość faktycznie się zmieniła, robimy timer (400 ms)
        _debounceTimer?.Stop();
        // A fresh timer replaces the stopped one. The old tick captured an older newValue, so
        // stopping it prevents a stale entry.
        _debounceTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(400) };
        // The lambda captures this call's e and newValue, but reads _pendingOldValue only when it
        // ticks, after the burst has settled.
        _debounceTimer.Tick += (_, _) =>
        {
            PushPropertyChange(e.PropertyName, _pendingOldValue, newValue);
            _isDragging = false;
            _pendingOldValue = null;
            // Stopping in the tick makes the timer fire once per burst.
            _debounceTimer.Stop();
        };
        _debounceTimer.Start();
    }

    /// <summary>
    /// Records the value before a change. While a burst is open (_isDragging), later values of the
    /// same property are ignored so the earliest one is kept; another property records the open
    /// burst and starts a new one.
    /// </summary>
    private void CurrentProjConfig_PropertyChanging(object sender, PropertyChangingEventArgs e)
    {
        // Jeśli cofamy/podnosimy – nie logujemy w ogóle
        if (_suppressHistory)
            return;

        // Ignorujemy kolejne sub‐changings, dopóki jeszcze nie nastąpi AddToHistoryWhenChanged
        if (_isDragging && e.PropertyName == _pendingProperty)
            return;

        // Only ProjectConfig senders carry the properties that are read back through reflection.
        if (sender is not ProjectConfig proj)
            return;

        // Another property while one is pending: the pending change is recorded first.
        if (_isDragging)
        {
            // Stopping the timer keeps its tick from pushing the same burst a second time. The
            // pending property's current value becomes the entry's new value. Example: slider A
            // goes 1→4, then checkbox B changes within 400 ms; the entry A 1→4 is pushed at once,
            // and B opens its own burst.
            _debounceTimer?.Stop();
            _isDragging = false;
            PushPropertyChange(_pendingProperty, _pendingOldValue, proj.GetType().GetProperty(_pendingProperty)?.GetValue(proj));
        }

        var prop = proj.GetType().GetProperty(e.PropertyName);
        if (prop == null)
            return;

        // PropertyChanging fires before the setter stores the new value, so the getter still
        // returns the old one here.
        _pendingOldValue = prop.GetValue(proj);
        _pendingProperty = e.PropertyName;
        _isDragging = true;
    }

    private void PushPropertyChange(string propertyName, object oldValue, object newValue)
    {
        // Entries with a null old or new value are dropped, so a change from or to null cannot be
        // undone.
        if (string.IsNullOrEmpty(propertyName) || oldValue == null || newValue == null)
            return;

        var change = new PropertyChange(propertyName, oldValue, newValue);
        _history.AddItem(change);
        // Both commands are refreshed because a new entry changes what CanUndo and CanRedo report.
        UndoCommand.NotifyCanExecuteChanged(); RedoCommand.NotifyCanExecuteChanged();
    }

    private void OnUndo(object sender, UndoRedoEventArgs e)
    {
        // Only PropertyChange items are applied; any other item type is ignored.
        if (e.CurrentItem is PropertyChange change)
            ApplyPropertyChange(change, true);
    }

    private void OnRedo(object sender, UndoRedoEventArgs e)
    {
        if (e.CurrentItem is PropertyChange change)
            ApplyPropertyChange(change, false);
    }

    /// <summary>
    /// Writes the stored old value on undo or the new value on redo through reflection. It then
    /// hands the change to AddRedoItem or AddUndoItem so it can be reversed again.
    /// </summary>
    private void ApplyPropertyChange(PropertyChange change, bool isUndo)
    {
        try
        {
            // Suppression keeps PropertyChanging from opening a burst for this write. The finally
            // block clears it even if the property is missing or SetValue throws.
            _suppressHistory = true;
            var prop = CurrentProjConfig.GetType().GetProperty(change.PropertyName);
            if (prop == null) return;
            object valueToSet = isUndo ? change.OldValue : change.NewValue;
            // SetValue raises the config's change events synchronously, so the server and preview
            // side effects in CurrentProjConfig_PropertyChanged also run for undo and redo.
            prop.SetValue(CurrentProjConfig, valueToSet);
            if (isUndo)
                _history.AddRedoItem(change);
            else
                _history.AddUndoItem(change);
        }
        finally
        {
            _suppressHistory = false;
            UndoCommand.NotifyCanExecuteChanged(); RedoCommand.NotifyCanExecuteChanged();
        }
    }
    
    [RelayCommand]
    private async Task SaveProjectAsync()
    {
        // Saving needs a created project; its path comes from the project creator, not from
        // AppState.
        if (string.IsNullOrEmpty(_projectCreator.CurrentProject.FullPath))
        {
            await DialogHelper.ShowMessage("Please create project first.", "Project not created");
            return;
        }

        // A project already saved to a known file is written again to the normalized path without
        // asking.
        if (_projectCreator.CurrentProject.IsSaved && !string.IsNullOrEmpty(_projectCreator.CurrentProject.SavedProjectFilePath))
        {
            string normalized = Path.GetFullPath(_projectCreator.CurrentProject.SavedProjectFilePath);
            ProjectPersistence.SaveProject(_appState, normalized);
            SettingsManager.Instance.AddRecentFile(normalized);
        }
        else
        {
            var topLevel = App.TopLevel;
            if (topLevel?.StorageProvider == null)
                return;

            var storageProvider = topLevel?.StorageProvider;
            if (storageProvider == null)
                return;

            // A project never saved before asks for a file, the same as Save As.
            var file = await storageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = "Save Project",
                DefaultExtension = "3proj",
                FileTypeChoices = new List<FilePickerFileType>
                {
                    new("AldeZa Project")
                    {
                        Patterns = new[] { "*.3proj" }
                    }
                }
            });

            if (file != null)
            {
                // The flag and path are set before SaveProject is called, so the state passed to
                // it already holds them.
                _appState.ProjectInfo.IsSaved = true;
                _appState.ProjectInfo.SavedProjectFilePath = file.Path.LocalPath;
                ProjectPersistence.SaveProject(_appState, file.Path.LocalPath);
                SettingsManager.Instance.AddRecentFile(file.Path.LocalPath);
            }
        }
        // Reached after both branches, including when the picker was closed without choosing a
        // file.
        NotificationService.Status.Message = " | Project successfully saved .... Ready ";
    }

    // ---------- Save As … ----------
    [RelayCommand(CanExecute = nameof(CanSaveAs))]
    private async Task SaveProjectAsAsync()
    {
        var topLevel = App.TopLevel;
        if (topLevel?.StorageProvider == null)
            return;

        var storageProvider = topLevel.StorageProvider;

        var file = await storageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = "Save Project As",
            DefaultExtension = "3proj",
            FileTypeChoices = new List<FilePickerFileType>
            {
                new("AldeZa Project")
                {
                    Patterns = new[] { "*.3proj" }
                }
            }
        });

        // A closed picker leaves the state untouched and shows no status.
        if (file != null)
        {
            _appState.ProjectInfo.IsSaved = true;
            _appState.ProjectInfo.SavedProjectFilePath = file.Path.LocalPath;
            ProjectPersistence.SaveProject(_appState, file.Path.LocalPath);
            SettingsManager.Instance.AddRecentFile(file.Path.LocalPath);
            NotificationService.Status.Message = " | Project successfully saved .... Ready ";
        }
    }
    // metoda pomocnicza, żeby uniknąć null-check w wielu miejscach
    private bool CanSaveAs() =>
        _appState.ProjectInfo is not null
     && !string.IsNullOrEmpty(_appState.ProjectInfo.FullPath)
     && _appState.ProjectInfo.IsSaved;

    [RelayCommand]
    private async Task LoadProjectAsync()
    {
        var storageProvider = GetStorageProvider();
        if (storageProvider == null) return;

        var files = await storageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Open Project",
            AllowMultiple = false,
            FileTypeFilter = new List<FilePickerFileType>
            {
                new FilePickerFileType("AldeZa Project")
                {
                    Patterns = new[] { "*.3proj" }
                }
            }
        });

        // A closed picker returns an empty or null list; both end the load.
        if (files is null || files.Count == 0)
            return;

        var path = files[0].Path.LocalPath;

        if (string.IsNullOrEmpty(path))
            return;

        // The result is discarded here; failures have already been reported inside or end
        // silently.
        await LoadProjectInternalAsync(path);
    }

    /// <summary>
    /// Returns null when the app has no top-level window, for example before the main window
    /// exists.
    /// </summary>
    private static IStorageProvider? GetStorageProvider()
    {
        return App.TopLevel?.StorageProvider;
    }

    /// <summary>
    /// Loads project from given path. Returns loaded AppState on success, null on failure.
    /// Throws exceptions on unrecoverable errors.
    /// </summary>
    public async Task<AppState> LoadProjectInternalAsync(string projectFilePath)
    {
        // validProjectLoaded ends the folder-retry loop. isCustomProjFolder marks that the user
        // picked a new folder, so assets and paths must be re-resolved and the project file saved
        // again.
        bool validProjectLoaded = false;
        bool isCustomProjFolder = false;
        string selectedPath = string.Empty;
        ProjectIntegrityChecker integrityChecker = null;
        
        // A null result ends the load with no message.
        var loaded = ProjectPersistence.LoadProject(projectFilePath);
        if (loaded == null)
            return null;

        if (loaded.ProjectInfo == null || string.IsNullOrEmpty(loaded.ProjectInfo.FullPath))
            return null;

        // A storage provider is required here even when the saved folder still exists.
        var storageProvider = GetStorageProvider();
        if (storageProvider == null)
            return null;

        //If we cant find path of project, we will ask to find folder or not. 
        if (loaded.ProjectInfo != null && !Directory.Exists(loaded.ProjectInfo.FullPath))
        {
            var result = await DialogHelper.ShowConfirmation(
                "Saved project folder does not exist." + Environment.NewLine +
                "Do you want to select a project folder?", "Opening stopped!");
            if (result == ButtonResult.No)
            {
                return null;
            }

            // Allows up to three folder picks. Example: two failing checks followed by a passing
            // third pick succeeds. After the third failed check the method returns null, even if
            // the user just chose to pick again.
            int retryCount = 0;
            do
            {
                selectedPath = string.Empty;
                var pickedFolders = await storageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
                {
                    AllowMultiple = false,
                    Title = "Select Project Folder"
                });

                if (pickedFolders != null && pickedFolders.Count > 0)
                {
                    var localPath = pickedFolders[0].TryGetLocalPath();
                    if (!string.IsNullOrEmpty(localPath))
                        selectedPath = Path.GetFullPath(localPath);
                }

                // A closed picker or a non-local folder ends the load.
                if (string.IsNullOrEmpty(selectedPath))
                    return null;

                NotificationService.Status.Message = "Checking Project Integrity ... Working";
                // Kept after the loop so the same checker later copies assets and updates paths
                // for the chosen folder.
                integrityChecker = new ProjectIntegrityChecker(selectedPath, loaded);
                if (await integrityChecker.RunIntegrityCheck(loaded.ProjectInfo.Id))
                {
                    NotificationService.Status.Message = "Project Integrity Finished ... Working";
                    // The saved project path is replaced with the folder that passed the check.
                    loaded.ProjectInfo.FullPath = selectedPath;
                    validProjectLoaded = true;
                    isCustomProjFolder = true;
                }
                else
                {
                    var result2 = await DialogHelper.ShowConfirmation(
                        "Project integrity check failed: missing folders." + Environment.NewLine +
                        "Do you want to select a different folder?", "Opening stopped!");
                    if (result2 == ButtonResult.No)
                    {
                        NotificationService.Status.Message = "Project load cancelled by user.";
                        return null;
                    }

                    NotificationService.Status.Message = "Project Integrity Finished ... Working";
                }

                retryCount++;
                if (!validProjectLoaded && retryCount >= 3)
                {
                    return null;
                }
            } while (!validProjectLoaded);
        }

        // When the saved folder exists, the checker is built on the stored path. Its copy and
        // update methods are only called when a new folder was picked.
        if (integrityChecker == null)
            integrityChecker = new ProjectIntegrityChecker(loaded.ProjectInfo.FullPath, loaded);
      
        //NOTE: Assets may be empty (no missing, no assets to gather)
        AssetTracker.ClearAll();
        // The tracker is cleared first so no assets from a previous project remain, then it is
        // refilled from the saved list.
        if (loaded.AllAssets != null)
        {
            foreach (var item in loaded.AllAssets)
                AssetTracker.AddCopyExisting(item.Id, item);
        }

        if (isCustomProjFolder)
        {
            NotificationService.Status.Message = "Gathering Assets ... Working";
            // Runs after the tracker is filled, since the copy works from the registered assets.
            await integrityChecker.CopyAndVerifyAssets();
            NotificationService.Status.Message = "Gathering Finished ... Working";;
        }

        //Load Model path set to absolute path. 
        if (isCustomProjFolder &&
            loaded.CurrentModelState is not null &&
            loaded.CurrentModelState.Path is not null)
        {
            // The model path is mapped through the tracker, keeping the original when there is no
            // match.
            loaded.CurrentModelState.Path =
                AssetTracker.ResolveOrOriginal(
                    loaded.CurrentModelState.Path,
                    loaded.ProjectInfo);
        }
        
        //Naprawa tekstur po załadowaniu JSON
        if (isCustomProjFolder)
        {
            integrityChecker.UpdateTexturePathsFromTracker();
        }
        
        //NOTE: Empty list for selected lights should be set already in load project from json. Set empty list when restoring json file. 
        //update lights path to latest 
        if (isCustomProjFolder)
        {
            integrityChecker.UpdateSpotLightPaths();
        }
        
        // Copies into the shared _appState instead of replacing it, so every holder of that
        // reference sees the loaded project.
        _appState.CopyFrom(loaded);

        // Update project info and current project of appstate when loaded project is valid.
        if (loaded.ProjectInfo != null)
        {
            // The project creator is restored too, because other commands read the project path
            // from CurrentProject.
            _appState.ProjectInfo = loaded.ProjectInfo;
            _projectCreator.RestoreProject(loaded.ProjectInfo);
        }

        if (_appState.ProjectInfo != null)
        {
            try
            {
                // Any running Node processes are killed, and a server is started for the loaded
                // folder. If it is not ready in time, the preview address is left unchanged.
                if (_appState.CurrentProjectConfig.UseNodeServer)
                {
                    await NodeServerManager.KillAllNodeJs();
                    await NodeServerManager.StartNodeServerAsync(_appState.ProjectInfo.FullPath);
                    var serverReady = await WebViewProvider.WaitForServerAsync("http://localhost:3000/", 10, 500);
                    if (serverReady)
                    {
                        WebViewProvider.SetServerAddress("http://localhost:3000/");
                    }
                    
                    OnPropertyChanged(nameof(IsNodeToggleEnabled));
                }
                else
                {
                    WebViewProvider.SetServerAddress(_appState.CurrentProjectConfig.ServerAddress);
                }
                NavigatePreview();
                // Project-dependent controls are enabled only after the preview has been pointed
                // at the project.
                UseCdnEnabled = true;
            }
            catch (Exception ex)
            {
                // Returning null here leaves _appState already holding the loaded project.
                NotificationService.Status.Message = "Failed to start Node server: " + ex.Message;
                return null;
            }
        }
        
        StatusService.Status.Message = "PROJECT: " + _projectCreator.CurrentProject.Name;
        StatusService.Status.Message += " | PROJECT PATH: " + _projectCreator.CurrentProject.FullPath;
        NotificationService.Status.Message = " | Project successfully loaded .... Ready ";

        // After a folder re-pick, the .3proj file is saved again, so the next open finds the new
        // folder.
        if (isCustomProjFolder && _appState.ProjectInfo != null && !string.IsNullOrEmpty(projectFilePath))
        {
            try
            {
                //if user changed directories after navigating, make sure a .3proj path is set for future operations 
                _appState.ProjectInfo.SavedProjectFilePath = projectFilePath;
                ProjectPersistence.SaveProject(_appState, projectFilePath);
            }
            catch (Exception ex)
            {
                NotificationService.Status.Message = "Failed to save project: " + ex.Message;
            }
        }

        // Returns the shared instance, not the loaded copy.
        return _appState;
    }
    [RelayCommand]
    private async Task PickRoot()
    {
        var topLevel = App.TopLevel;
        if (topLevel == null || topLevel.StorageProvider == null)
            return;

        var storageProvider = topLevel.StorageProvider;
        if (storageProvider == null)
            return;

        var folders = await storageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            AllowMultiple = false,
            Title = "Select Project Root Folder"
        });

        if (folders != null && folders.Count > 0)
        {
            // TryGetLocalPath gives null for a folder without a local file-system path, which
            // leads to the message below.
            var localPath = folders[0].TryGetLocalPath();

            if (!string.IsNullOrEmpty(localPath))
                CurrentProjConfig.ProjectRootFolder = Path.GetFullPath(localPath);
            else
                NotificationService.Status.Message = "Selected folder path is invalid.";
        }

        // Picking a root folder can make the view-files command available.
        ViewFilesCommand.NotifyCanExecuteChanged();
    }
    
    /// <summary>
    /// Either a project path or a chosen root folder is enough to enable viewing files.
    /// </summary>
    private bool CanOpenViewFiles() =>
        !string.IsNullOrWhiteSpace(_appState.ProjectInfo?.FullPath) ||
        !string.IsNullOrWhiteSpace(CurrentProjConfig.ProjectRootFolder);
    
    private async void ViewFiles()
    {
        // guard: nothing selected → do nothing
        if (string.IsNullOrWhiteSpace(_appState.ProjectInfo?.FullPath) 
            && string.IsNullOrWhiteSpace(CurrentProjConfig.ProjectRootFolder))
        {
            return;
        }
        
        try
        {
            var folderPath = string.Empty;
            // The project folder is preferred when it exists on disk. Path.Exists returns false
            // for null or a missing path, so the root folder is used instead. Example: if the
            // project folder has been deleted, the root folder opens.
            if (Path.Exists(_appState.ProjectInfo?.FullPath))
            {
                folderPath = _appState.ProjectInfo.FullPath;
            }
            else
            {
                folderPath = CurrentProjConfig.ProjectRootFolder;
            }
            
            // Any exception while opening the folder is swallowed.
            var launcher = App.TopLevel?.Launcher;
            if (launcher is not null && !string.IsNullOrWhiteSpace(folderPath))
                await launcher.LaunchDirectoryInfoAsync(new DirectoryInfo(folderPath));
        }
        catch
        {
            // ignore...
        }
    }

    [RelayCommand]
    private async Task ProjectCreate()
    {
        // IsBusy is cleared in finally, including on every early return.
        _appState.IsBusy = true;
        try
        {
            if (!string.IsNullOrEmpty(CurrentProjConfig.ProjectRootFolder) &&
                !string.IsNullOrEmpty(CurrentProjConfig.ProjectName))
            {
                // The trimmed name is written back so the folder name and the config agree; for
                // example, " Demo " becomes "Demo". The write goes through the config's change
                // handlers and history.
                var projectName = CurrentProjConfig.ProjectName.Trim();

                CurrentProjConfig.ProjectName = projectName;
                // The project folder is a child of the root folder named after the project; an
                // existing folder stops creation.
                string projectFullPath = Path.Combine(CurrentProjConfig.ProjectRootFolder, projectName);
                // Check if directory already exists
                if (Directory.Exists(projectFullPath))
                {
                    await DialogHelper.ShowMessage(
                        "The project directory already exists. Please change project name.", "Project Exist");
                    return; // Exit the method without creating a new project
                }
                else
                {
                    var result = ButtonResult.None;
                    // The question is asked only when a project with a different name is already
                    // open. Otherwise result stays None, and creation goes straight on.
                    if (!string.IsNullOrEmpty(_projectCreator.CurrentProject.Name) && _projectCreator.CurrentProject.Name != CurrentProjConfig.ProjectName)
                        result = await DialogHelper.ShowConfirmation(
                            $"It appears you already work on project {_projectCreator.CurrentProject.Name}?" +
                            $"\nDo you want to create new project?" +
                            $"\nYES will create all new project." +
                            $"\nNO will copy project to new project with new name." +
                            $"\nCANCEL will abort operation.", "Working Project", ButtonEnum.YesNoCancel);
                    
                    if (result == ButtonResult.Cancel)
                        return;
                    
                    // Yes kills Node and restarts the process, so nothing after this point runs.
                    if (result == ButtonResult.Yes)
                    {
                        //Restart app to clean server folder and not get trash from previous project created by this app.
                        await NodeServerManager.KillAllNodeJs();
                        RestartApp();
                        return;
                    }
                    
                    // Reached on None or No. No keeps the current in-memory state and copies the
                    // project under the new name.
                    _projectCreator.CheckAndCreateProject(CurrentProjConfig.ProjectName,
                        CurrentProjConfig.ProjectRootFolder, result == ButtonResult.No);
                    // The status line is built from the project creator's values after the project
                    // has been created.
                    StatusService.Status.Message = "PROJECT: " + _projectCreator.CurrentProject.Name;
                    StatusService.Status.Message += " | PROJECT PATH: " + _projectCreator.CurrentProject.FullPath;
                    NotificationService.Status.Message = " | Project successfully created....Ready ";

                    //start node server and wait until is finished before preview.
                    if (CurrentProjConfig.UseNodeServer)
                    {
                        // Any running server is killed first, so the new server serves the new
                        // project folder.
                        await NodeServerManager.KillAllNodeJs();
                        await NodeServerManager.StartNodeServerAsync(projectFullPath);
                        //nie tracimy czasu wyświetlając ekran 3000 nim nie wystartuje
                        bool isServerReady =
                            await WebViewProvider.WaitForServerAsync("http://localhost:3000/", 10, 500);

                        if (isServerReady)
                        {
                            WebViewProvider.SetServerAddress("http://localhost:3000/");
                        }
                    }
                    else
                    {
                        WebViewProvider.SetServerAddress(CurrentProjConfig.ServerAddress);
                    }

                    NavigatePreview();
                    // A project path now exists, so the Node toggle becomes disabled.
                    OnPropertyChanged(nameof(IsNodeToggleEnabled));
                    UseCdnEnabled = true;
                }
            }
            else
            {
                await DialogHelper.ShowMessage("Please write project name and find server root folder.",
                    "Please fill all fields");
            }
        }
        finally
        {
            _appState.IsBusy = false;
        }
    }


    /// <summary>
    /// Starts a new instance of the current executable, then ends this process with exit code 0.
    /// Unsaved in-memory state is lost.
    /// </summary>
    public static void RestartApp()
    {
        Process.Start(Environment.ProcessPath);   // odpalamy PEŁNĄ ścieżkę exe
        Environment.Exit(0);                       // wychodzima
    }

    [RelayCommand]
    private void RefreshPreview()
    {
        // Listeners decide what a reload does.
        RequestReload?.Invoke();
    }

    [RelayCommand]
    private void NavigatePreview()
    {
        // Called after the server address is set, so listeners navigate to the current address.
        RequestNavigate?.Invoke();
    }

    [RelayCommand]
    private async Task UpdateProjectSettings()
    {
        // IsBusy is cleared in finally, however the update ends; a failure is reported.
        _appState.IsBusy = true;
        try
        {
            // Updating settings needs a created project, taken from the project creator.
            if (string.IsNullOrEmpty(_projectCreator.CurrentProject.FullPath))
            {
                await DialogHelper.ShowMessage("Please create project first.", "Project not created");
                return;
            }

            // The preview reloads only after the update completes; a thrown exception skips the
            // reload and shows the message instead.
            await _projectUpdate.UpdateProjectSettings();
            RefreshPreview();
        }
        catch (Exception ex)
        {
            await DialogHelper.ShowMessage("Failed to update project settings: " + ex.Message, "Update failed");
        }
        finally
        {
            _appState.IsBusy = false;
        }
    }
}
