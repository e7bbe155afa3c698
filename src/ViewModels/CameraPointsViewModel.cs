/*
 * The view model backs the camera-point editor. It holds the CamPointConfig that AppState also
 * references, and turns user actions into edits of its camera points (tweens), its
 * texture-to-camera connectors and its tween background image. Writing the files is handed to the
 * injected services, and reloading is requested through RequestReload. Edits to the config are
 * recorded for undo and redo: PropertyChanging captures the old value, PropertyChanged restarts a
 * 400 ms debounce, and the timer tick pushes one PropertyChange into _history. Undo and redo write
 * values back by reflection through dotted property paths, while _suppressHistory stops them from
 * being recorded again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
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
namespace AldeZa.ViewModels;

// Orchestrates the camera-point management workflow.
public partial class CameraPointsViewModel: ViewModelBase, IUndoable
{
    /// <summary>
    /// These dependencies come only from the constructor. AppState also carries the shared config,
    /// the busy flag and the loaded model and project state that this class forwards.
    /// </summary>
    private readonly AppState              _appState;
    private readonly IProjectCreator       _projectCreator;
    private readonly ICamPoiCreator        _camPoiCreator;
    // Fired when the project needs to be reloaded after the camera points were updated.
    public event Action? RequestReload;

    // Supplies the raw camera IO data.
    public Func<Task<string?>>? RequestCamIOData { get; set; }

    public AppState        AppState           => _appState;
    /// <summary>
    /// This is the inverse of TweenImage.SpriteAutoGenImages. Because the flag lives on a nested
    /// object, its change notification is raised by the TweenImage handler that
    /// AttachCamPoiHandlers installs.
    /// </summary>
    public bool IsSpriteAutoGenImagesDisabled => !CurrentCamPoiConfig.TweenImage.SpriteAutoGenImages;

    // Easing function names exposed to the UI.
    public ObservableCollection<string> Easings { get; } = new ObservableCollection<string>
    {
        "Select easing function",
        "Linear",
        "Quadratic",
        "Cubic",
        "Quartic",
        "Quintic",
        "Sinusoidal",
        "Exponential",
        "Circular",
        "Elastic",
        "Back",
        "Bounce"
    };

    /// <summary>
    /// The toolkit generates CurrentCamPoiConfig from this field. Setting it to a different
    /// instance runs OnCurrentCamPoiConfigChanged.
    /// </summary>
    [ObservableProperty]
    private CamPointConfig currentCamPoiConfig = new CamPointConfig();

    [ObservableProperty]
    private CameraPoint selectedCameraPoint;

    /// <summary>
    /// CurrentLoadedModel and CurrentModelState read straight from AppState. Their change events
    /// reach bindings through the PropertyChanged forwarder set up in the constructor.
    /// </summary>
    public SceneRoot? CurrentLoadedModel => _appState.CurrentLoadedModel;

    [ObservableProperty]
    private string selectedAnimation;

    public ModelConfig? CurrentModelState => _appState.CurrentModelState;

    [ObservableProperty]
    private AssignedTexture? selectedTexture;

    [ObservableProperty]
    private Connector selectedConnector;

    [ObservableProperty]
    private Bitmap tweenBckgImage;

    [ObservableProperty]
    private Bitmap tweenBackgroundImage;

    /// <summary>
    /// The generated property names drop the leading underscore, giving IsCamPresetsExpanded and so
    /// on. Only the presets section starts expanded.
    /// </summary>
    [ObservableProperty]
    private bool _IsCamPresetsExpanded = true;

    [ObservableProperty]
    private bool _IsCamImageExpanded;

    [ObservableProperty]
    private bool _IsVisualExpanded;

    [ObservableProperty]
    private bool _IsBindingsExpanded;

    /// <summary>
    /// The CanExecute of both commands reads _history, so every push or apply calls
    /// NotifyCanExecuteChanged on both to refresh their state.
    /// </summary>
    public IRelayCommand UndoCommand { get; }

    public IRelayCommand RedoCommand { get; }

    /// <summary>
    /// The toolkit calls this only when the new value differs from the old one. It reattaches the
    /// handlers and publishes the instance to AppState.
    /// </summary>
    partial void OnCurrentCamPoiConfigChanged(CamPointConfig value)
    {
        AttachCamPoiHandlers(value);
        _appState.CurrentCamPoiConfig = value;
    }

    public CameraPointsViewModel(AppState appState, IProjectCreator projectCreator, ICamPoiCreator camPoiCreator)
    {
        _appState        = appState;
        _projectCreator  = projectCreator;
        _camPoiCreator   = camPoiCreator;

        // Share the same CamPointConfig instance as AppState so every consumer sees identical data.
        _appState.CurrentCamPoiConfig = CurrentCamPoiConfig;
        // SyncFromAppState runs on each ProjectLoaded, so the view model takes up the config that
        // the loaded project left in AppState.
        _appState.ProjectLoaded += SyncFromAppState;
        // The lists of textures and animations follow the model and project that replace them.
        _appState.PropertyChanged += (_, e) => { if (e.PropertyName is nameof(AppState.CurrentLoadedModel) or nameof(AppState.CurrentModelState)) OnPropertyChanged(e.PropertyName); };

        UserSettingsMapper.ApplyToCameraPoints(SettingsManager.CurrentSettings.UserSettings, CurrentCamPoiConfig);

        // _history is a field initializer, so it already exists when these lambdas and the
        // subscriptions below use it.
        UndoCommand = new RelayCommand(() => _history.Undo(),
                                      () => _history.CanUndo());

        RedoCommand = new RelayCommand(() => _history.Redo(),
                                      () => _history.CanRedo());

        // The commands only ask _history to move. The property write itself happens in OnUndo and
        // OnRedo, from the entry the event carries.
        _history.UndoHappened += OnUndo;
        _history.RedoHappened += OnRedo;

        // Handlers are attached last, so the user-setting values applied above are not recorded as
        // undoable edits.
        AttachCamPoiHandlers(CurrentCamPoiConfig);
    }

    // Pulls the latest CamPointConfig from AppState after a project is loaded so stale settings from the
    // previous project don't bleed over.
    private void SyncFromAppState()
    {
        // If the loaded project left a config in AppState, it is adopted. Otherwise a fresh one is
        // created and published, so AppState does not stay null afterward.
        if (_appState.CurrentCamPoiConfig != null)
            CurrentCamPoiConfig = _appState.CurrentCamPoiConfig;
        else
        {
            CurrentCamPoiConfig       = new CamPointConfig();
            _appState.CurrentCamPoiConfig = CurrentCamPoiConfig;
        }
        // This is needed when the adopted instance equals the current one, because the generated
        // setter then skips OnCurrentCamPoiConfigChanged.
        AttachCamPoiHandlers(CurrentCamPoiConfig);
    }

    private void AttachCamPoiHandlers(CamPointConfig config)
    {
        if (config?.TweenImage != null)
        {
            config.TweenImage.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(config.TweenImage.SpriteAutoGenImages))
                    OnPropertyChanged(nameof(IsSpriteAutoGenImagesDisabled));
            };
        }

        // Removing before adding keeps a single subscription of these two handlers, however often
        // the same instance passes through here.
        config.PropertyChanging -= Current_PropertyChanging;
        config.PropertyChanged  -= CurrentCamPoiConfig_PropertyChanged;
        config.PropertyChanging += Current_PropertyChanging;
        config.PropertyChanged  += CurrentCamPoiConfig_PropertyChanged;
    }

    // Mirror the overlay colour multiplier onto the post-processing config so both stay consistent.
    private void CurrentCamPoiConfig_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Property names may be dotted paths, so the suffix test matches
        // "TweenMeta.OverlayColorMultiply" as well as the bare name.
        if (e.PropertyName?.EndsWith(nameof(CurrentCamPoiConfig.TweenMeta.OverlayColorMultiply)) == true)
        {
            double v = CurrentCamPoiConfig.TweenMeta.OverlayColorMultiply;
            // When CurrentPPConfig is null, the lifted comparison is true, and the inner check
            // then skips the write.
            if (_appState.CurrentPPConfig?.OverlayColorMultiply != v)
            {
                if (_appState.CurrentPPConfig != null)
                    _appState.CurrentPPConfig.OverlayColorMultiply = v;
            }
        }
        // Every config change, including the overlay one, is passed on for undo recording.
        AddToHistoryWhenChanged(sender, e);
    }

    /// <summary>
    /// Walks a dotted path from root and returns the object that owns the final property, together
    /// with its PropertyInfo, so callers can read or set nested values. For
    /// "TweenMeta.OverlayColorMultiply" the target is root.TweenMeta and the property is
    /// OverlayColorMultiply. A missing property or a null intermediate value yields a null pair,
    /// which callers detect by checking the property.
    /// </summary>
    private static (object Target, PropertyInfo Prop) ResolvePropertyPath(object root, string path)
    {
        var         segments = path.Split('.');
        object       current  = root;
        PropertyInfo? lastProp = null;
        foreach (var seg in segments)
        {
            if (current == null)
                return (null, null)!;
            lastProp = current.GetType().GetProperty(seg);
            if (lastProp == null)
                return (null, null)!;
            // Only the intermediate segments are dereferenced. The final one stays a PropertyInfo
            // so that SetValue can later write through it.
            if (seg != segments.Last())
                current = lastProp.GetValue(current);
        }
        return (current!, lastProp!);
    }

    /// <summary>
    /// Records one undo entry per burst of edits of one property: each change restarts a 400 ms
    /// timer, and only when it fires is the (pending old value, latest new value) pair pushed.
    /// With a slider dragged from 1 to 5 in steps, the history gets a single entry 1 -&gt; 5.
    /// </summary>
    private async void AddToHistoryWhenChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Writes made by undo or redo set _suppressHistory and must not create new entries.
        if (_suppressHistory) return;
        if (sender is not CamPointConfig) return;
        if (string.IsNullOrEmpty(e.PropertyName)) return;

        // The event carries only the name, so the new value is read back by reflection.
        var (target, prop) = ResolvePropertyPath(sender, e.PropertyName);
        if (prop == null) return;
        var newValue = prop.GetValue(target);

        // A property other than the pending one had its entry recorded already, when the pending
        // one began to change.
        if (e.PropertyName != _pendingProperty) return;

        // If the value ends up back at the captured old value, the burst ends and nothing is
        // recorded.
        if (_pendingOldValue != null && Equals(_pendingOldValue, newValue))
        {
            _debounceTimer?.Stop();
            _isDragging       = false;
            _pendingOldValue  = null;
            _pendingProperty  = null;
            return;
        }

        _debounceTimer?.Stop();
        // Each change replaces the stopped timer with a fresh one, so only the last change's tick
        // survives. Its closure captures that change's newValue, and the tick runs on the UI
        // dispatcher.
        _debounceTimer        = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(400) };
        _debounceTimer.Tick  += (_, __) =>
        {
            // Clearing the pending state after the push lets the next PropertyChanging start a new
            // burst.
            PushPropertyChange(e.PropertyName, _pendingOldValue, newValue);
            _isDragging       = false;
            _pendingOldValue  = null;
            _pendingProperty  = null;
            _debounceTimer!.Stop();
        };
        _debounceTimer.Start();
    }

    /// <summary>
    /// Captures the value before an edit. While _isDragging is set, later PropertyChanging events
    /// of the same property are ignored, so the old value stays the one from before the burst
    /// started; another property's first records the pending entry. The debounce tick clears the
    /// flag.
    /// </summary>
    private void Current_PropertyChanging(object? sender, PropertyChangingEventArgs e)
    {
        if (_suppressHistory) return;
        if (_isDragging && e.PropertyName == _pendingProperty) return;
        if (sender is CamPointConfig cfg)
        {
            // The name is resolved as a path, so nested properties of the config are captured too.
            var (target, prop) = ResolvePropertyPath(cfg, e.PropertyName);
            if (prop == null) return;
            if (_isDragging)
            {
                // The timer is stopped first, so the entry pushed here is not pushed a second time
                // when the timer would have ticked.
                _debounceTimer?.Stop();
                var (pendingTarget, pendingProp) = ResolvePropertyPath(cfg, _pendingProperty!);
                PushPropertyChange(_pendingProperty!, _pendingOldValue!, pendingProp?.GetValue(pendingTarget)!);
            }
            // PropertyChanging fires before the write, so this reads the value from before the
            // edit.
            _pendingOldValue = prop.GetValue(target);
            _pendingProperty = e.PropertyName;
            _isDragging = true;
        }
    }

    /// <summary>
    /// _isDragging, _pendingProperty and _pendingOldValue describe the burst in progress. They are
    /// set together in Current_PropertyChanging and cleared together when the burst ends or is
    /// recorded.
    /// </summary>
    private bool        _isDragging;
    private object?     _pendingOldValue;
    private string?     _pendingProperty;
    /// <summary>
    /// This is true only while ApplyPropertyChange is writing a value.
    /// </summary>
    private bool        _suppressHistory;
    private DispatcherTimer? _debounceTimer;

    private readonly UndoRedoClass<PropertyChange> _history = new UndoRedoClass<PropertyChange>();

    /// <summary>
    /// Adds one entry and refreshes both commands. Entries with a missing name or a null old or new
    /// value are dropped, so a change from or to null is never undoable.
    /// </summary>
    private void PushPropertyChange(string propertyName, object oldValue, object newValue)
    {
        if (string.IsNullOrEmpty(propertyName) || oldValue == null || newValue == null)
            return;

        var change = new PropertyChange(propertyName, oldValue, newValue);
        _history.AddItem(change);
        UndoCommand.NotifyCanExecuteChanged(); RedoCommand.NotifyCanExecuteChanged();
    }

    private void OnUndo(object? sender, UndoRedoEventArgs e)
    {
        // Only PropertyChange items are applied; items of any other type are ignored.
        if (e.CurrentItem is PropertyChange change)
            ApplyPropertyChange(change, isUndo: true);
    }

    private void OnRedo(object? sender, UndoRedoEventArgs e)
    {
        if (e.CurrentItem is PropertyChange change)
            ApplyPropertyChange(change, isUndo: false);
    }

    private void ApplyPropertyChange(PropertyChange change, bool isUndo)
    {
        try
        {
            // The flag is set before SetValue, so the PropertyChanging and PropertyChanged events
            // that the write raises are ignored by the recording handlers.
            _suppressHistory = true;
            var (target, prop) = ResolvePropertyPath(CurrentCamPoiConfig!, change.PropertyName);
            // This early return still runs the finally block, which resets the flag.
            if (prop == null) return;

            // Undo writes the old value and redo writes the new one.
            var newValue = isUndo ? change.OldValue : change.NewValue;

            prop.SetValue(target, newValue);
            // An undone entry is handed to the redo side, and a redone entry goes back to the undo
            // side.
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
    private async Task FillProjectData()
    {
        if (string.IsNullOrEmpty(_projectCreator.CurrentProject.FullPath))
        {
            await DialogHelper.ShowMessage("Please create project first.", "Project not created");
            return;
        }

        // Without a provider of camera data the command ends silently, with no message.
        if (RequestCamIOData == null)
            return;

        var camData = await RequestCamIOData.Invoke();
        // The camera data must contain "Pos:" and three parts. Otherwise it is treated as no camera
        // position having been set.
        if (string.IsNullOrEmpty(camData) || !camData.Contains("Pos:") || camData.Split("@@", StringSplitOptions.RemoveEmptyEntries).Length < 3)
        {
            await DialogHelper.ShowMessage("Data list is empty! Make sure you set your camera position.",
                                           "No Data");
            return;
        }

        // Quotes are removed before the final split. For example, Pos:"1,2,3"@@"0,90,0"@@"0,0,0"
        // gives Position Pos:1,2,3, Rotation 0,90,0 and Target 0,0,0.
        camData = camData.Replace("\"", "");
        // The data is expected as position@@rotation@@target, with quotes already stripped.
        var parts = camData.Split(new[] { "@@" }, StringSplitOptions.RemoveEmptyEntries);
        // The point goes into AppState's config, which is the same instance this view model holds
        // while the two are in sync.
        var config = _appState.CurrentCamPoiConfig;
        if (config == null)
            return;
        var ioData = new TweenIoData
        {
            Position = parts[0],
            Rotation = parts[1],
            Target   = parts[2]
        };
        // Names use the first six hex digits of a GUID in "N" format, for example
        // CameraView_3f2a9c; uniqueness is not checked.
        var camPoint = new CameraPoint
        {
            Name        = "CameraView_" + Guid.NewGuid().ToString("N")[..6],
            TweenIoData = ioData
        };
        config.AllTweens.Add(camPoint);
    }

    [RelayCommand]
    private async Task UpdateCameraPoints()
    {
        _appState.IsBusy = true;
        try
        {
            // The reload is requested only once the update has written the files.
            await _camPoiCreator.UpdateCameraPointsAsync();
            RequestReload?.Invoke();
        }
        catch (Exception ex)
        {
            // A failure shows the exception message and skips the reload. In both cases the
            // finally block clears IsBusy.
            await DialogHelper.ShowMessage(
                $"Cannot update the camera views. Original error: {ex.Message}",
                "Error Updating Camera Views");
        }
        finally
        {
            _appState.IsBusy = false;
        }
    }

    [RelayCommand]
    private void ShowTooltip(CameraPoint point)
    {
        // The editor receives the point object itself, not a copy made here.
        var vm     = new TooltipEditorViewModel(point);
        var window = new TooltipEditorWindow { DataContext = vm };
        vm.CloseRequested += (_, saved) => {
            window.Close();
            // After a save, a "Tooltip" change is raised on this view model for any binding that
            // displays it.
            if (saved) OnPropertyChanged("Tooltip");
        };
        var parent = App.TopLevelWindow;
        // Without a top-level window, the dialog is never shown.
        if (parent != null) window.ShowDialog(parent);
    }

    [RelayCommand]
    private void RemoveTween(CameraPoint point)
    {
        // Only a point that is in AllTweens is removed; null or unknown points are ignored.
        if (point != null && CurrentCamPoiConfig!.AllTweens.Contains(point))
            CurrentCamPoiConfig.AllTweens.Remove(point);
    }

    [RelayCommand]
    private async Task AddAdvConnection()
    {
        // Textures and camera points must both exist before a connection can be made.
        if (CurrentModelState!.AllTextures.Count == 0 || CurrentCamPoiConfig!.AllTweens.Count == 0)
        {
            await DialogHelper.ShowMessage("Please import textures and create camera views.", "No data");
            return;
        }

        if (SelectedTexture == null || SelectedCameraPoint == null)
        {
            await DialogHelper.ShowMessage("Please select texture and camera views.", "Selection Error");
            return;
        }

        // Check for duplicate connections
        foreach (var connector in CurrentCamPoiConfig.AllConnectors)
        {
            // A texture or a camera point may belong to at most one connector, so either match
            // rejects the new pair with the same message.
            if (connector.AdvConnection.SelectedTexture == SelectedTexture)
            {
                await DialogHelper.ShowMessage("This connection already exists or one of the elements is already connected.",
                                               "Connection Error");
                return;
            }

            if (connector.AdvConnection.SelectedCameraPoint == SelectedCameraPoint)
            {
                await DialogHelper.ShowMessage("This connection already exists or one of the elements is already connected.",
                                               "Connection Error");
                return;
            }
        }

        // A missing animation is stored as an empty string.
        var newAdvConnection = new AdvConnection
        {
            SelectedTexture     = SelectedTexture,
            SelectedCameraPoint = SelectedCameraPoint,
            SelectedAnimation   = SelectedAnimation ?? string.Empty
        };

        // The connector is named from six GUID hex digits, the same way as camera points.
        var newConnection = new Connector
        {
            Name          = "Connection_" + Guid.NewGuid().ToString("N")[..6],
            AdvConnection = newAdvConnection
        };

        CurrentCamPoiConfig?.AllConnectors.Add(newConnection);
    }

    [RelayCommand]
    private async Task RemoveSelectedConnection(Connector connector)
    {
        // Only a connector that is in AllConnectors is removed.
        if (connector != null && CurrentCamPoiConfig!.AllConnectors.Contains(connector))
            CurrentCamPoiConfig.AllConnectors.Remove(connector);
    }

    [RelayCommand]
    private async Task RemoveAllAdvConnections()
    {
        CurrentCamPoiConfig!.AllConnectors.Clear();
    }
    [RelayCommand]
    private async Task TweenBackgroundImageLoad()
    {
        var topLevel = App.TopLevel;
        // Without a storage provider the command does nothing.
        if (topLevel?.StorageProvider == null) return;

        var files = await topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title         = "Open Tween Image",
            AllowMultiple = false,
            FileTypeFilter = new[]
            {
                new FilePickerFileType("Select Tween Image")
                {
                    // The second filter, FilePickerFileTypes.All, lets any file be chosen besides
                    // these patterns.
                    Patterns = new[] { "*.bmp", "*.jpg", "*.jpeg", "*.png", "*.gif" }
                },
                FilePickerFileTypes.All
            }
        });

        if (files == null || files.Count == 0) return;

        // The old path is read before anything changes, so the previous file can be deleted.
        var sourcePath   = CurrentCamPoiConfig.TweenImage.TweenBckgPath;
        // TryGetLocalPath returns null for items without a local path, which ends the command.
        var selectedPath = files[0].TryGetLocalPath();
        if (string.IsNullOrEmpty(selectedPath)) return;

        try
        {
            // Delete the previous file if one was set
            if (!string.IsNullOrEmpty(sourcePath) && File.Exists(sourcePath))
                _projectCreator.FileDelete(sourcePath, ProjectCreator.FoldersToCopy[5]);

            // Load the new image and update path
            if (!string.IsNullOrEmpty(selectedPath) && File.Exists(selectedPath))
            {
                // The stream is disposed at the end of this block, after the bitmap has been built
                // from it.
                using var stream = File.OpenRead(selectedPath);
                TweenBackgroundImage = new Bitmap(stream);
                CurrentCamPoiConfig.TweenImage.TweenBckgPath = selectedPath;
                _appState.CurrentCamPoiConfig = CurrentCamPoiConfig;
            }
        }
        catch (Exception ex)
        {
            // Any read or decode failure is reported with the exception message instead of
            // propagating.
            await DialogHelper.ShowMessage(
                $"Cannot read file from disk. Original error: {ex.Message}",
                "Error Loading Env Map");
        }
    }

    [RelayCommand]
    private void TweenBackgroundImageRemove()
    {
        // The removal runs only when a path is set. It deletes the file, resets the path to an
        // empty string and clears the preview bitmap.
        if (CurrentCamPoiConfig.TweenImage.TweenBckgPath != null)
        {
            _projectCreator.FileDelete(CurrentCamPoiConfig.TweenImage.TweenBckgPath, ProjectCreator.FoldersToCopy[5]);
            CurrentCamPoiConfig.TweenImage.TweenBckgPath    = string.Empty;
            _appState.CurrentCamPoiConfig = CurrentCamPoiConfig;
            TweenBackgroundImage           = null;
        }
    }
}
