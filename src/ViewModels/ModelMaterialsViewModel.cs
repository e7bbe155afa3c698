/*
 * Edits one ModelConfig and the SceneRoot loaded for it, keeps both mirrored into the shared
 * AppState, and drives the model, environment map, texture, replacement and upload commands.
 * Config edits become undo entries in two steps. PropertyChanging stores the first old value of a
 * property, and each PropertyChanged restarts a 400 ms timer; the timer's tick, or a change to a
 * different property, pushes one PropertyChange. Undo and redo write the stored values back by
 * reflection with recording switched off. When a project loads, SyncFromAppState adopts AppState's
 * objects and re-attaches the change handlers, and upload starts the USD export server, pushes the
 * object into the scene and then waits for a USDZ file.
 */
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AldeZa.Helpers;
using AldeZa.Models;
using AldeZa.Services;
using AldeZa.Views;
using Material.Icons;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Numerics;
using System.Reflection;

namespace AldeZa.ViewModels;

public partial class ModelMaterialsViewModel : ViewModelBase, IUndoable
{
    /// <summary>
    /// Undo history of property edits. The two commands read CanUndo/CanRedo only through
    /// CanExecute, so each method that changes the history calls NotifyCanExecuteChanged on both
    /// afterwards.
    /// </summary>
    private readonly UndoRedoClass<PropertyChange> _history = new();
    public IRelayCommand UndoCommand { get; }
    public IRelayCommand RedoCommand { get; }

    private readonly ObjectLoader _loader;
    private readonly IObjectCreator _objectCreator;
    private readonly IProjectCreator _projectCreator;
    private readonly AppState _appState;
    public AppState AppState => _appState;

    /// <summary>
    /// State of the edit burst being recorded. _pendingProperty and _pendingOldValue hold the
    /// property path and the value captured when it began to change, and _isDragging marks a burst
    /// as open. The timer fires 400 ms after the latest change of that property. _suppressHistory
    /// is set while undo or redo writes a value back, so that write is not recorded again.
    /// </summary>
    private DispatcherTimer? _debounceTimer;
    private bool _isDragging;
    private object? _pendingOldValue;
    private string? _pendingProperty;
    private bool _suppressHistory;

    // Server
    private UsdExportServer _server = null!;

    /// <summary>
    /// Source for the model tree. It is replaced whole on model load and on project sync, and
    /// ResolvePropertyPath is not involved: ResolveNames searches it to turn a selected node into
    /// names.
    /// </summary>
    public ObservableCollection<SceneRoot> SceneRoots { get; } = new();

    /// <summary>
    /// Raised when the model path changes and after upload; callers check for null and skip the
    /// steps after it when nothing listens.
    /// </summary>
    public event Action? RequestReload;

    [ObservableProperty] private SceneRoot _sceneModel = new();
    [ObservableProperty] private ModelConfig _currentModel = new();
    [ObservableProperty] private bool _isTreeViewExpanded = false;
    [ObservableProperty] private Bitmap? _envMapImage;
    [ObservableProperty] private ISceneNode? _selectedNode;
    [ObservableProperty] private int _selectedUvMapType;
    [ObservableProperty] private bool _is3dModelExpanded = true;
    [ObservableProperty] private bool _isSavedTexturesExpanded = false;
    [ObservableProperty] private bool _isObjectReplacementsExpanded = true;
    [ObservableProperty] private bool _isObjectSetupExpanded = true;
    /// <summary>
    /// Set false in OnCurrentModelChanged when the config holds a texture group named Global, and
    /// true otherwise.
    /// </summary>
    [ObservableProperty] private bool _canUseLimitRaycast = true;

    /// <summary>
    /// Fixed choices for the material picker; the first entry is a prompt rather than a material.
    /// </summary>
    public ObservableCollection<string> AvailableMaterials { get; } =
        new()
        {
            "Please Select Material",
            "Standard Material",
            "Physical Material",
            "Phong Material",
            "Lambert Material",
            "Normal Material",
            "Toon Material",
            "Shadow Material"
        };

    /// <summary>
    /// Wires the shared state first, then loads user settings into the new config, then attaches
    /// the history and change handlers, and starts the export server last.
    /// </summary>
    public ModelMaterialsViewModel(IObjectCreator objectCreator, ObjectLoader loader, IProjectCreator projectCreator, AppState appState)
    {
        _objectCreator = objectCreator;
        _loader = loader;
        _projectCreator = projectCreator;
        _appState = appState;

        // You cannot declare and inizialize variables here, so i need to use regular setter
        _appState.CurrentModelState = CurrentModel;
        _appState.CurrentLoadedModel = SceneModel;

        _appState.ProjectLoaded += SyncFromAppState;

        // Runs before the PropertyChanging/PropertyChanged handlers are attached below, so the
        // settings written here produce no undo entries and no reload.
        UserSettingsMapper.ApplyToModel(SettingsManager.CurrentSettings.UserSettings, CurrentModel);

        // The preview is built only for a saved path whose file still exists; a missing file
        // leaves no preview instead of reaching the Bitmap constructor.
        EnvMapImage = (CurrentModel.EnvMap.Path != null && File.Exists(CurrentModel.EnvMap.Path)) ? new Bitmap(CurrentModel.EnvMap.Path) : null;

        UndoCommand = new RelayCommand(() => _history.Undo(), () => _history.CanUndo());
        RedoCommand = new RelayCommand(() => _history.Redo(), () => _history.CanRedo());

        // The history raises these with the entry to apply; ApplyPropertyChange does the actual
        // write.
        _history.UndoHappened += OnUndo;
        _history.RedoHappened += OnRedo;

        CurrentModel.PropertyChanging += Current_PropertyChanging;
        CurrentModel.PropertyChanged += CurrentModel_PropertyChanged;

        StartServer();
    }

    /// <summary>
    /// Handler for AppState.ProjectLoaded. It adopts the scene and config the project put into
    /// AppState, or creates empty ones and stores them back, so both sides refer to the same
    /// instances. The setters also run OnSceneModelChanged and OnCurrentModelChanged, which refresh
    /// the environment preview.
    /// </summary>
    private void SyncFromAppState()
    {
        if (_appState.CurrentLoadedModel != null)
            SceneModel = _appState.CurrentLoadedModel;
        else
        {
            SceneModel = new SceneRoot();
            _appState.CurrentLoadedModel = SceneModel;
        }

        if (_appState.CurrentModelState != null)
            CurrentModel = _appState.CurrentModelState;
        else
        {
            CurrentModel = new ModelConfig();
            _appState.CurrentModelState = CurrentModel;
        }

        // Here the tree shows only the project's loaded root, while LoadModelAsync fills it from
        // every root the loader holds.
        SceneRoots.Clear();
        if (_appState.CurrentLoadedModel != null)
            SceneRoots.Add(_appState.CurrentLoadedModel);

        // Removing before adding leaves one subscription of each handler when the project's config
        // is the same instance that is already hooked.
        CurrentModel.PropertyChanging -= Current_PropertyChanging;
        CurrentModel.PropertyChanged -= CurrentModel_PropertyChanged;
        CurrentModel.PropertyChanging += Current_PropertyChanging;
        CurrentModel.PropertyChanged += CurrentModel_PropertyChanged;

        // These three share CanOpenTexturesWindow, which depends on CurrentModel.Path and so may
        // change with the new config.
        OpenTexturesWindowCommand.NotifyCanExecuteChanged();
        OpenGlobalTexturesWindowCommand.NotifyCanExecuteChanged();
        OpenReplacementsWindowCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Runs after each config change. Nested changes arrive with dotted names such as EnvMap.Path,
    /// which ResolvePropertyPath later follows. Being async void, the steps after the await
    /// continue later, after the setter that raised the event has returned.
    /// </summary>
    private async void CurrentModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "Path")
        {
            await _objectCreator.EnsureUsdExporterPresence();

            // Without a listener there is nothing to reload, and the method returns before the
            // EnvMap and history steps below. A path change with no listener is therefore recorded
            // in history only when another property's change follows it.
            if (RequestReload == null) return;
            RequestReload();
        }

        if (e.PropertyName == "EnvMap.Path")
        {
            // A null path or a file that no longer exists clears the preview instead of loading
            // it.
            var filePath = CurrentModel.EnvMap?.Path;
            if (filePath != null && File.Exists(filePath))
                DrawImagePreview(filePath);
            else
                EnvMapImage = null;
        }

        if (e.PropertyName == "SelectedUvType")
        {
            // Copies the value into the view model property bound to the UI. Its change hook
            // writes the same value back, and the generated setter raises nothing for an equal
            // value, so the two do not loop.
            SelectedUvMapType = CurrentModel.SelectedUvType;
        }

        // Keeps AppState on the current config after every change, including changes the history
        // ignores.
        _appState.CurrentModelState = CurrentModel;

        AddToHistoryWhenChanged(sender, e);
    }

    /// <summary>
    /// Walks a dotted property path by reflection and returns the object that owns the last
    /// segment, together with that segment's PropertyInfo. Example: "EnvMap.Path" on a ModelConfig
    /// gives target = model.EnvMap and prop = its Path property, while a plain "Name" gives target
    /// = model. A missing property or a null object anywhere along the way yields (null, null).
    /// </summary>
    private static (object? Target, PropertyInfo? Prop) ResolvePropertyPath(object root, string path)
    {
        var parts = path.Split('.');
        object? current = root;
        PropertyInfo? prop = null;

        foreach (var part in parts)
        {
            if (current == null)
                return (null, null);

            prop = current.GetType().GetProperty(part);
            if (prop == null)
                return (null, null);

            // Navigate deeper if not the last part
            if (part != parts.Last())
                current = prop.GetValue(current);
        }

        return (current, prop);
    }

    /// <summary>
    /// Second half of recording, run after each PropertyChanged. Only the property whose burst is
    /// open is handled, and each change restarts the timer, so a quick run of edits becomes one
    /// entry. Example: a value going 1.0 → 0.9 → 0.8 with less than 400 ms between steps stores 1.0
    /// at the first PropertyChanging. Then, 400 ms after the last step, it pushes (1.0, 0.8).
    /// </summary>
    private void AddToHistoryWhenChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (_suppressHistory) return;

        if (sender is not ModelConfig model || string.IsNullOrEmpty(e.PropertyName))
            return;

        var (target, prop) = ResolvePropertyPath(model, e.PropertyName);
        if (prop == null)
            return;

        var newValue = prop.GetValue(target);

        // A property other than the pending one had its entry recorded already, when the pending
        // one began to change.
        if (e.PropertyName != _pendingProperty)
            return;

        // Back at the value before the burst: the burst ends, nothing is recorded.
        if (_pendingOldValue != null && Equals(_pendingOldValue, newValue))
        {
            _debounceTimer?.Stop();
            _isDragging = false;
            _pendingOldValue = null;
            _pendingProperty = null;
            return;
        }

        _debounceTimer?.Stop();
        // Each event creates a new timer and stops the previous one, so only the tick of the
        // latest event runs, carrying that event's newValue in its closure.
        _debounceTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(400) };
        _debounceTimer.Tick += (_, __) =>
        {
            // _pendingOldValue is read when the tick runs, so it is still the value stored when
            // the burst began.
            PushPropertyChange(e.PropertyName, _pendingOldValue, newValue);
            _isDragging = false;
            _pendingOldValue = null;
            _pendingProperty = null;
            _debounceTimer.Stop();
        };
        _debounceTimer.Start();
    }

    /// <summary>
    /// First half of recording, run before a config value is written, so the value read here is
    /// still the old one.
    /// </summary>
    private void Current_PropertyChanging(object? sender, PropertyChangingEventArgs e)
    {
        if (_suppressHistory) return;

        // While a change is pending, later PropertyChanging events of the same property keep the
        // first old value; the timer tick clears _isDragging so the next edit captures a fresh one.
        if (_isDragging && e.PropertyName == _pendingProperty) return;

        if (sender is ModelConfig model)
        {
            var (target, prop) = ResolvePropertyPath(model, e.PropertyName);
            if (prop == null) return;

            // Another property's change ends the pending burst: its entry is recorded first.
            if (_isDragging)
            {
                // The timer is stopped so its tick cannot push the same burst a second time; the
                // pending property's present value serves as its new value.
                _debounceTimer?.Stop();
                var (pendingTarget, pendingProp) = ResolvePropertyPath(model, _pendingProperty!);
                PushPropertyChange(_pendingProperty!, _pendingOldValue, pendingProp?.GetValue(pendingTarget));
            }

            _pendingOldValue = prop.GetValue(target);
            _pendingProperty = e.PropertyName;
            _isDragging = true;
        }
    }

    /// <summary>
    /// Entries whose old or new value is null are dropped, so a change from or to null, such as
    /// clearing a path, leaves no undo entry.
    /// </summary>
    private void PushPropertyChange(string propertyName, object? oldValue, object? newValue)
    {
        if (string.IsNullOrEmpty(propertyName) || oldValue == null || newValue == null)
            return;

        var change = new PropertyChange(propertyName, oldValue, newValue);
        _history.AddItem(change);
        UndoCommand.NotifyCanExecuteChanged(); RedoCommand.NotifyCanExecuteChanged();
    }

    private void OnUndo(object? sender, UndoRedoEventArgs e)
    {
        if (e.CurrentItem is PropertyChange change)
            ApplyPropertyChange(change, isUndo: true);
    }

    private void OnRedo(object? sender, UndoRedoEventArgs e)
    {
        if (e.CurrentItem is PropertyChange change)
            ApplyPropertyChange(change, isUndo: false);
    }

    /// <summary>
    /// Writes the entry's old value on undo or its new value on redo. _suppressHistory makes the
    /// resulting change events skip recording, while their other effects, such as refreshing the
    /// preview, still happen. The entry is then handed to the opposite side of the history. When
    /// the path no longer resolves, nothing is written and the entry is not handed on. The finally
    /// block clears the flag and refreshes both commands on every exit.
    /// </summary>
    private void ApplyPropertyChange(PropertyChange change, bool isUndo)
    {
        try
        {
            _suppressHistory = true;
            var (target, prop) = ResolvePropertyPath(CurrentModel, change.PropertyName);
            if (prop == null) return;

            var value = isUndo ? change.OldValue : change.NewValue;
            prop.SetValue(target, value);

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

    /// <summary>
    /// Registers the file under the objEnv key before building the preview. HDR, HDRI and EXR files
    /// get a 200 by 150 preview from PreviewImageHelper, which receives only the extension and
    /// size; other formats load straight into a Bitmap. Example: "Sky.HDR" gives the extension
    /// "hdr".
    /// </summary>
    private void DrawImagePreview(string filePath)
    {
        var fileExt = Path.GetExtension(filePath)?.TrimStart('.').ToLowerInvariant() ?? "";
        EnvMapHelper.SetReferenceMap("objEnv", filePath);
        if (fileExt == "hdri" || fileExt == "hdr" || fileExt == "exr")
        {
            EnvMapImage = PreviewImageHelper.CreatePrevImgHdrExr(fileExt, 200, 150);
        }
        else
        {
            EnvMapImage = new Bitmap(filePath);
        }
    }

    /// <summary>
    /// Picks one model file and loads it, and only then replaces the current model. The old assets
    /// are untracked, Path, Name and Ext are set, texture groups and object swaps are reset, and
    /// the new root goes into SceneModel, AppState and the tree. A null load result shows a dialog
    /// before anything is changed; an exception shows its message.
    /// </summary>
    [RelayCommand]
    private async Task LoadModelAsync()
    {
        var topLevel = App.TopLevel;

        if (topLevel?.StorageProvider is not { } provider)
            return;

        var options = new FilePickerOpenOptions
        {
            Title = "Open 3D Model",
            AllowMultiple = false,
            FileTypeFilter = new[]
            {
                new FilePickerFileType("3D Models")
                {
                    Patterns = new[] { "*.gltf", "*.glb", "*.3ds", "*.fbx", "*.dae", "*.obj" }
                }
            }
        };

        var result = await provider.OpenFilePickerAsync(options);
        if (result is null || result.Count == 0)
            return;

        var storageFile = result[0];
        var localPath = storageFile.TryGetLocalPath();
        // Some storage providers give no local path, for example sandboxed or remote files. The
        // file is then copied to a unique temp name so the loader can open it from disk.
        if (string.IsNullOrEmpty(localPath))
        {
            // The GUID prefix keeps repeated picks of files with the same name from overwriting
            // each other; the copy stays in the temp folder.
            localPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"{Guid.NewGuid()}_{storageFile.Name}");
            await using var s = await storageFile.OpenReadAsync();
            await using var outFs = System.IO.File.Create(localPath);
            await s.CopyToAsync(outFs);
        }
        // Example: "C:\Models\Car.GLB" gives "glb" here and "Car" as the name set below.
        var ext = Path.GetExtension(localPath)?.TrimStart('.').ToLowerInvariant() ?? "";

        try
        {
            var root = await _loader.LoadAsync(ext, localPath, true);
            if (root == null)
            {
                await DialogHelper.ShowMessage("Failed to load model.", "Error Loading");
                return;
            }

            // Must run before the next line, because it reads the old Path of CurrentModel to find
            // what to untrack.
            await ClearModelFromAssets(CurrentModel, SceneModel);

            // Setting Path goes through CurrentModel_PropertyChanged, which ensures the exporter
            // is present and raises RequestReload.
            CurrentModel.Path = localPath;
            CurrentModel.Name = Path.GetFileNameWithoutExtension(localPath);
            CurrentModel.Ext = ext;

            OpenTexturesWindowCommand.NotifyCanExecuteChanged();
            OpenGlobalTexturesWindowCommand.NotifyCanExecuteChanged();
            OpenReplacementsWindowCommand.NotifyCanExecuteChanged();
            // Runs before the list is cleared below, since it walks the current texture groups.
            // With RemoveGlobalToo false, the Global group's files stay tracked and the group is
            // kept.
            await ClearTextureAssets(CurrentModel.RemoveGlobalToo);

            if (CurrentModel.RemoveGlobalToo)
            {
                CurrentModel.AllTextures.Clear();
            }
            else
            {
                var global = CurrentModel.AllTextures.FirstOrDefault(t => t.Name == "Global");
                if (global != null)
                {
                    CurrentModel.AllTextures.Clear();
                    CurrentModel.AllTextures.Add(global);
                }
            }

            CurrentModel.AllObjectSwaps.Clear();

            // Assign the loaded root as AppState CurennLoadedModel
            SceneModel = root;
            _appState.CurrentLoadedModel = root;
            _appState.CurrentModelState = CurrentModel;

            SceneRoots.Clear();
            // The tree gets every root the loader holds, not only the returned one.
            foreach (var item in _loader.SceneRoots)
            {
                SceneRoots.Add(item);
            }
        }
        catch (Exception ex)
        {
            await DialogHelper.ShowMessage("Cannot read file from disk. Original error: " + ex.Message, "Error Loading");
        }
    }

    /// <summary>
    /// Untracks the previous model file and its sidecars; a .gltf also releases the .bin with the
    /// same base name, so "scene.gltf" frees "scene.bin". Nothing happens when the old config has
    /// no path.
    /// </summary>
    private static async Task ClearModelFromAssets(ModelConfig oldModel, SceneRoot? oldRoot)
    {
        if (string.IsNullOrEmpty(oldModel.Path))
            return;

        AssetTracker.RemoveByPath(oldModel.Path);
        if (oldModel.Path.EndsWith(".gltf", StringComparison.InvariantCultureIgnoreCase))
            AssetTracker.RemoveByPath(Path.ChangeExtension(oldModel.Path, "bin"));

        // An .obj model also releases its .mtl sidecar.
        if (oldModel.Path.EndsWith(".obj", StringComparison.OrdinalIgnoreCase))
            AssetTracker.RemoveByPath(Path.ChangeExtension(oldModel.Path, "mtl"));

        // Ako gltf ima podnesli teksturi izchisti i nih
        if (oldRoot == null) return;
        // Textures listed in the old root's stats are released by file name only, so
        // "maps/wood.png" removes the asset named "wood.png".
        if (oldRoot.Stats.ObjectTexturesCount > 0)
        {
            foreach (var gltfTexturePath in oldRoot.Stats.ObjectTextures)
            {
                AssetTracker.RemoveByName(Path.GetFileName(gltfTexturePath));
            }
        }
    }

    /// <summary>
    /// Untracks the files of every texture group, skipping the group named Global unless allItems
    /// is true; the groups themselves stay in the list.
    /// </summary>
    private async Task ClearTextureAssets(bool allItems = false)
    {
        foreach (var item in CurrentModel.AllTextures)
        {
            if (item.Name == "Global" && !allItems)
                continue;

            foreach (var tfItem in item.Textures)
            {
                AssetTracker.RemoveByPath(tfItem.Path);
            }
        }
    }

    /// <summary>
    /// Picks an environment image, which must have a local path; unlike model loading there is no
    /// temp copy. The previous file is deleted from the project folder unless EnvMapHelper reports
    /// it in use under objEnv. Then the config, the reference map and the preview are updated.
    /// </summary>
    [RelayCommand]
    private async Task LoadEnvMap()
    {
        var provider = App.TopLevel?.StorageProvider;

        if (provider is null)
            return;

        var options = new FilePickerOpenOptions
        {
            Title = "Open Image",
            AllowMultiple = false, // 👈 single file only
            SuggestedStartLocation = await provider.TryGetWellKnownFolderAsync(WellKnownFolder.Pictures),
            FileTypeFilter = new[]
            {
                new FilePickerFileType("Select Environment Image")
                {
                    Patterns = new[] { "*.bmp", "*.jpg", "*.png", "*.hdr", "*.hdri", "*.exr", "*.gif" }
                },
                FilePickerFileTypes.All
            }
        };

        var result = await provider.OpenFilePickerAsync(options);
        if (result is null || result.Count == 0)
            return;


        var storageFile = result[0]; // because AllowMultiple = false

        var oldPath = CurrentModel.EnvMap.Path;
        var localPath = storageFile.TryGetLocalPath();
        // Both values are computed before the empty check. A null path makes them null, the ??
        // turns the extension into "", and the check below returns.
        var ext = Path.GetExtension(localPath)?.TrimStart('.').ToLowerInvariant() ?? "";
        var name = Path.GetFileNameWithoutExtension(localPath);
        if (string.IsNullOrEmpty(localPath))
            return;

        try
        {
            // Only a file that still exists is deleted; FileDelete receives the path together with
            // FoldersToCopy[4].
            if (!string.IsNullOrEmpty(oldPath) && File.Exists(oldPath))
            {
                if (!EnvMapHelper.IsFileInUse(oldPath, "objEnv"))
                    _projectCreator.FileDelete(oldPath, ProjectCreator.FoldersToCopy[4]);
            }

            CurrentModel.EnvMap.Path = localPath;
            CurrentModel.EnvMap.Name = name;
            CurrentModel.EnvMap.Ext = ext;
            _appState.CurrentModelState = CurrentModel;

            EnvMapHelper.SetReferenceMap("objEnv", localPath);

            if (ext == "hdri" || ext == "hdr" || ext == "exr")
            {
                EnvMapImage = PreviewImageHelper.CreatePrevImgHdrExr(ext, 200, 150);
            }
            else
                EnvMapImage = new Bitmap(localPath);
        }
        catch (Exception ex)
        {
            await DialogHelper.ShowMessage("Cannot read file from disk. Original error: " + ex.Message, "Error Loading Env Map");
        }
    }

    /// <summary>
    /// Does nothing when no environment map is set. Otherwise it applies the same delete rule as
    /// LoadEnvMap, empties the path, name and extension, clears the objEnv reference and drops the
    /// preview.
    /// </summary>
    [RelayCommand]
    private async Task RemoveEnvMap()
    {
        if (CurrentModel.EnvMap?.Path != null)
        {
            if (!EnvMapHelper.IsFileInUse(CurrentModel.EnvMap.Path, "objEnv"))
                _projectCreator.FileDelete(CurrentModel.EnvMap.Path, ProjectCreator.FoldersToCopy[4]);

            CurrentModel.EnvMap.Path = null;
            CurrentModel.EnvMap.Name = String.Empty;
            CurrentModel.EnvMap.Ext = String.Empty;
            _appState.CurrentModelState = CurrentModel;

            EnvMapHelper.SetReferenceMap("objEnv", null);

            EnvMapImage = null;
        }
    }

    // -------------------- Markers' functions --------------------
    [RelayCommand]
    private async Task UploadModel()
    {
        // IsBusy is cleared in the finally block, so each early return and any exception also end
        // the busy state.
        _appState.IsBusy = true;
        try
        {
            if (String.IsNullOrEmpty(_projectCreator.CurrentProject.FullPath))
            {
                await DialogHelper.ShowMessage("Please create project first.", "Project not created!");
                return;
            }

            if (String.IsNullOrEmpty(CurrentModel?.Path))
            {
                await DialogHelper.ShowMessage("Please add 3d object first", "Object list is empty!");
                return;
            }

            if (CurrentModel.AllTextures.Any(t => CurrentModel.AllObjectSwaps.Any(s => NormalizeName(t.Features.NiceName) == NormalizeName(s.Options.NiceName))))
            {
                await DialogHelper.ShowMessage("Please rename overlapping names." + Environment.NewLine +
                    "Texture and replacement group names must be unique." + Environment.NewLine +
                    "(Note: default text like 'Textures assigned for' or 'Replacement objects for' is ignored when checking uniqueness.)", "Texture/Replacement Name Conflict");
            }

            // Better: pre-normalize once (avoids repeated string ops in Select)
            var textureNames = CurrentModel.AllTextures.Select(t => NormalizeName(t.Features.NiceName));
            var swapNames = CurrentModel.AllObjectSwaps.Select(s => NormalizeName(s.Options.NiceName));

            // Example: the groups "Textures assigned for Chair" and "Replacement objects for
            // Chair" both normalize to "Chair" and stop the upload. Intersect yields distinct
            // names, so each clash is listed once.
            var conflictList = textureNames.Intersect(swapNames).ToList();

            if (conflictList.Count > 0)
            {
                await DialogHelper.ShowMessage(
                    "Please rename overlapping names." + Environment.NewLine +
                    "Texture and replacement group names must be unique (default prefixes are ignored)." + Environment.NewLine +
                    "Conflicts: " + string.Join(", ", conflictList),
                    "Texture/Replacement Name Conflict");
                return;
            }

            StartServer();
            await LoadObjToSceneAsync();
        }
        finally
        {
            _appState.IsBusy = false;
        }
    }

    /// <summary>
    /// Removes the two default prefixes wherever they occur and trims; the comparisons that use it
    /// stay case-sensitive.
    /// </summary>
    private static string NormalizeName(string name) => name.Replace("Textures assigned for ", "").Replace("Replacement objects for ", "").Trim();

    /// <summary>
    /// Set by the view. It receives the model file name and is awaited to create the USDZ; when it
    /// is null, no USDZ is requested.
    /// </summary>
    public Func<string, Task<string>>? RequestUsdzModel { get; set; }
    /// <summary>
    /// Sends the model into the scene, asks the view to reload, then waits for the USDZ. If the
    /// project copy at "&lt;project&gt;/&lt;FoldersToCopy[1]&gt;/&lt;cleaned name&gt;" already
    /// exists, LoadObjToScene gets doNotGenerateUsdzFile = true. With no RequestReload listener,
    /// the method returns before the USDZ step.
    /// </summary>
    private async Task LoadObjToSceneAsync()
    {
        var modelName = _projectCreator.CleanInvalidPathChars(Path.GetFileName(CurrentModel.Path));
        var objPathSource = System.IO.Path.Combine(_projectCreator.CurrentProject.FullPath, ProjectCreator.FoldersToCopy[1], modelName);
        var usdzModel = System.IO.Path.Combine(_projectCreator.CurrentProject.FullPath, ProjectCreator.FoldersToCopy[1], System.IO.Path.ChangeExtension(modelName, "usdz"));
        bool doNotGenerateUsdzFile = File.Exists(objPathSource);

        await _objectCreator.LoadObjToScene(doNotGenerateUsdzFile);

        if (RequestReload == null) return;
        RequestReload();

        // Appended to the current status; WriteUsdFile later replaces the whole message.
        NotificationService.Status.Message += " | Wait for USDZ Creation";

        // This is where we add waiting task
        await WriteUsdFile(modelName, usdzModel);
    }

    // -------- USD Server ----------  

    /// <summary>
    /// Starts USD file server.
    /// </summary>
    public void StartServer()
    {
        // The status callback replaces the whole status message. StartAsync is not awaited, so
        // StartServer returns while the server is still starting.
        _server = UsdExportServer.Instance(AppState, _projectCreator, "Exports", msg => NotificationService.Status.Message = msg, () => { return; });
        _server.FileSaved += OnFileSaved;
        _ = _server.StartAsync();
    }

    private async void OnFileSaved(string path)
    {
    }

    /// <summary>
    /// Stops USD file server.
    /// </summary>
    public void StopServer()
    {
        _server?.Stop();
    }


    /// <summary>
    /// Waits a fixed 4 s, then checks for the USDZ next to the project copy. If it is absent,
    /// RequestUsdzModel is asked to build it; if it is present, the method only reports completion.
    /// </summary>
    public async Task WriteUsdFile(string modelName, string usdzModel)
    {
        await Task.Delay(4000);
        if (!File.Exists(usdzModel))
        {
            NotificationService.Status.Message = " | Creating USDZ File .... Working ";
            if (RequestUsdzModel == null)
                return;
            await RequestUsdzModel!.Invoke(modelName);
            NotificationService.Status.Message = " | Created USDZ File .... Ready ";
        }
        else
        {
            NotificationService.Status.Message = " | All Done .... Ready ";
        }
    }

    // -------------------- Textures' functions --------------------

    private bool CanOpenTexturesWindow()
    {
        // Shared by the texture, global texture and replacement commands; it turns true once a
        // model path is set. Callers refresh it with NotifyCanExecuteChanged after loads, syncs
        // and selection changes.
        return CurrentModel.Path != null;
    }

    [RelayCommand(CanExecute = nameof(CanOpenTexturesWindow))]
    private async Task OpenTexturesWindow()
    {
        // Turns the selected node into names and derives the group name from them. A name already
        // in use (ignoring case) is refused; otherwise the config's texture list is passed to the
        // editor. With an owner window the dialog is modal and awaited; without one the window is
        // shown and the method returns at once.
        if (SelectedNode == null)
        {
            await DialogHelper.ShowMessage("Please select a node in the model tree to assign textures.", "No Node Selected");
            return;
        }

        var layer = ResolveNames(SelectedNode);
        if (layer.Count == 0)
        {
            await DialogHelper.ShowMessage("Can`t operate on empty name.", "Name Error");
            return;
        }

        // Get a single texts from propagating clicked node => return the last on List 
        var cleanName = GetNormalizedNames(layer);

        // We need to show error on user if he/she wants to edit something that is not assigned
        var allTextures = _appState.CurrentModelState!.AllTextures;
        // Example: the names [Car, Body, Paint] give "Body*Paint", so an existing group
        // "body*paint" counts as the same one.
        var exist = allTextures.FirstOrDefault(t => t.Name.Equals(cleanName, StringComparison.OrdinalIgnoreCase));
        if (exist != null)
        {
            await DialogHelper.ShowMessage($"Texture group for '{cleanName}' already exist.", "Duplicate Assignment");
            return;
        }

        var vm = new TexturesViewModel(layer, _appState.CurrentModelState.AllTextures);
        var textures = new TexturesControl
        {
            DataContext = vm
        };
        vm.HostWindow = textures;

        // Show as dialog instead of plain window
        if (App.TopLevelWindow is { } owner)
            await textures.ShowDialog(owner);
        else
            textures.Show(); // fallback
    }

    [RelayCommand(CanExecute = nameof(CanOpenTexturesWindow))]
    private async Task OpenGlobalTexturesWindow()
    {
        // We need to show error on user if he/she wants to edit something that is not assigned
        var allTextures = _appState.CurrentModelState!.AllTextures;
        // Only one Global group is allowed; an existing one is edited through EditTexture instead.
        var exist = allTextures.FirstOrDefault(t => t.Name.Equals("Global", StringComparison.OrdinalIgnoreCase));
        if (exist != null)
        {
            await DialogHelper.ShowMessage($"Texture group for 'Global' already exist. Please use edit button", "Global Group Exists");
            return;
        }

        var vm = new TexturesViewModel(["Global"], _appState.CurrentModelState.AllTextures);
        var textures = new TexturesControl
        {
            DataContext = vm
        };
        vm.HostWindow = textures;

        // Show as dialog instead of plain window
        if (App.TopLevelWindow is { } owner)
            await textures.ShowDialog(owner);
        else
            textures.Show(); // fallback
    }

    [RelayCommand]
    private async Task EditTexture(AssignedTexture texture)
    {
        // Opens the same editor for an existing group, passing the group and the config's texture
        // list.
        var vm = new TexturesViewModel(texture, _appState.CurrentModelState!.AllTextures);
        var textures = new TexturesControl
        {
            DataContext = vm
        };
        vm.HostWindow = textures;

        // Show as dialog instead of plain window
        if (App.TopLevelWindow is { } owner)
            await textures.ShowDialog(owner);
        else
            textures.Show(); // fallback
    }

    [RelayCommand]
    private void RemoveTexture(AssignedTexture texture)
    {
        _appState.CurrentModelState!.AllTextures.Remove(texture);
    }

    // -------------------- General functions --------------------

    // Return a list of all names like: [0] ObjectName [1] GeoName [2] MatName
    private List<string> ResolveNames(object? node)
    {
        // Searches every object, primitive and material of the tree by reference. A matched object
        // or primitive is returned with the first material found beneath it, so the result has
        // three names or none. An object or primitive with no material beneath it is never matched
        // and yields the empty list that callers reject.
        foreach (var obj in SceneRoots.SelectMany(r => r.Objects))
        {
            foreach (var geo in obj.Primitives)
            {
                foreach (var mat in geo.Materials)
                {
                    if (node == obj)
                        return [obj.Name, geo.Name, mat.Name];
                    if (node == geo)
                        return [obj.Name, geo.Name, mat.Name];
                    if (node == mat)
                        return [obj.Name, geo.Name, mat.Name];

                }
            }
        }

        return [];
    }

    // Return the simplified name like: Material1 * Geometry (if so) 
    public static string GetNormalizedNames(IEnumerable<string> names)
    {
        // Joins the last two names with '*', so [Car, Body, Paint] gives "Body*Paint". A single
        // name is returned as is, and an empty or null input gives "".
        if (names == null || !names.Any())
            return string.Empty;

        var list = names as IList<string> ?? names.ToList();
        if (list.Count == 0)
            return string.Empty;

        if (list.Count == 1)
            return list[0];

        return $"{list[^2]}*{list[^1]}";
    }


    // -------------------- Markers' functions --------------------

    [RelayCommand(CanExecute = nameof(CanOpenTexturesWindow))]
    private async Task OpenReplacementsWindow()
    {
        // Same flow as OpenTexturesWindow, applied to the object swap list. The model path is
        // passed with !, and the command is enabled only when CanOpenTexturesWindow found a path.
        if (SelectedNode == null)
        {
            await DialogHelper.ShowMessage("Please select a node in the model tree to assign object replacements.", "No Node Selected");
            return;
        }

        var layer = ResolveNames(SelectedNode);
        if (layer.Count == 0)
        {
            await DialogHelper.ShowMessage("Can`t operate on empty name.", "Name Error");
            return;
        }

        // Get a single texts from propagating clicked node => return the last on List 
        var cleanName = GetNormalizedNames(layer);

        // We need to show error on user if he/she wants to edit something that is not assigned
        var objectReplacements = _appState.CurrentModelState!.AllObjectSwaps;
        var exist = objectReplacements.FirstOrDefault(t => t.Name.Equals(cleanName, StringComparison.OrdinalIgnoreCase));
        if (exist != null)
        {
            await DialogHelper.ShowMessage($"Replacement group for '{cleanName}' already exist.", "Duplicate Assignment");
            return;
        }

        var vm = new ObjectReplacemensViewModel(layer, _appState.CurrentModelState.AllObjectSwaps, _appState.CurrentModelState.Path!);
        var window = new ObjectReplacemens
        {
            DataContext = vm
        };
        vm.HostWindow = window;

        // Show as dialog instead of plain window
        if (App.TopLevelWindow is { } owner)
            await window.ShowDialog(owner);
        else
            window.Show(); // fallback
    }

    [RelayCommand]
    private async Task EditObjectSwap(SwapObject item)
    {
        // Opens the replacement editor for an existing swap group, with the config's swap list and
        // model path.
        var vm = new ObjectReplacemensViewModel(item, _appState.CurrentModelState!.AllObjectSwaps, _appState.CurrentModelState!.Path!);
        var window = new ObjectReplacemens
        {
            DataContext = vm
        };
        vm.HostWindow = window;

        // Show as dialog instead of plain window
        if (App.TopLevelWindow is { } owner)
            await window.ShowDialog(owner);
        else
            window.Show(); // fallback
    }

    [RelayCommand]
    private void RemoveObjectSwap(SwapObject item)
    {
        _appState.CurrentModelState!.AllObjectSwaps.Remove(item);
    }

    //___________________________ For extra code ___________________________

    partial void OnSceneModelChanged(SceneRoot value)
    {
        // Keeps AppState on the scene shown here whenever SceneModel is replaced.
        _appState.CurrentLoadedModel = value;
    }

    partial void OnCurrentModelChanged(ModelConfig value)
    {
        // Runs when a different config is assigned. It rebuilds the environment preview from the
        // config's path, sets CanUseLimitRaycast from whether a Global texture group exists, and
        // stores the config in AppState. Handler subscriptions are not moved here;
        // SyncFromAppState does that.
        var filePath = value?.EnvMap?.Path;
        if (filePath != null && File.Exists(filePath))
            DrawImagePreview(filePath);
        else
            EnvMapImage = null;

        if (value?.AllTextures != null)
        {
            var t = CurrentModel.AllTextures.FirstOrDefault(t => t.Name == "Global");
            if (t != null)
                CanUseLimitRaycast = false;
            else
                CanUseLimitRaycast = true;
        }


        _appState.CurrentModelState = value;
    }

    partial void OnIsTreeViewExpandedChanged(bool value) => IsTreeViewExpanded = value;
    partial void OnSelectedNodeChanged(ISceneNode? value)
    {
        // A cleared selection leaves the command states as they were.
        if (value == null)
            return;

        OpenTexturesWindowCommand.NotifyCanExecuteChanged();
        OpenGlobalTexturesWindowCommand.NotifyCanExecuteChanged();
        OpenReplacementsWindowCommand.NotifyCanExecuteChanged();
    }

    partial void OnSelectedUvMapTypeChanged(int value)
    {
        // Writes the picker's value into the config; if the config reports the change,
        // CurrentModel_PropertyChanged copies back the same value, which the generated setter
        // ignores.
        CurrentModel.SelectedUvType = value;
        _appState.CurrentModelState = CurrentModel;
    }
}
