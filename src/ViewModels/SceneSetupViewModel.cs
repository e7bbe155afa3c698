/*
 * Backs the scene settings panel. It holds one SceneConfig, hands it to the shared AppState and
 * turns edits to its properties into undo/redo entries. A PropertyChanging handler captures a
 * property's starting value. The PropertyChanged handler then restarts a 400 ms timer, and when
 * the timer fires it records one entry from that start to the latest value, so a slider drag
 * becomes a single step. Undo and redo write values back by reflection through a dotted property
 * path, while a flag keeps those writes out of the history. Edits on the EnvMap and
 * OverrideMaterial sub-objects refresh a preview bitmap and the boolean flags the view binds to,
 * and commands load or remove the environment image, rebuild the scene and open the
 * post-processing window.
 */
using Avalonia;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AldeZa.Helpers;
using AldeZa.Models;
using AldeZa.Services;
using AldeZa.Views;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

namespace AldeZa.ViewModels
{
    public partial class SceneSetupViewModel : ViewModelBase, IUndoable
    {
        /// <summary>
        /// Undo/redo store of PropertyChange entries. UndoCommand and RedoCommand query it for
        /// CanExecute and are re-notified whenever an entry is pushed or replayed.
        /// </summary>
        private readonly UndoRedoClass<PropertyChange> _history = new();
        private readonly AppState _appState;
        private readonly IProjectCreator _projectCreator;
        private readonly ISceneCreator _sceneCreator;
        private readonly IHtmlCreator _htmlCreator;

        /// <summary>
        /// Holds the most recently opened post-processing window; each OpenPostProcessing call
        /// replaces it with a new one.
        /// </summary>
        private PostProcessing? _postProcessing;

        // ── Defer history until after the user stops dragging ─────────────────
        private DispatcherTimer? _debounceTimer;
        /// <summary>
        /// True from the first PropertyChanging of a property until its entry is recorded or the
        /// value returns to its start. While it is true, further PropertyChanging events for
        /// _pendingProperty are ignored, so the first captured value is kept.
        /// </summary>
        private bool _isDragging;
        /// <summary>
        /// Value the pending property had before the run of edits began. Null means no run is open,
        /// and PushPropertyChange records nothing when it is null.
        /// </summary>
        private object? _pendingOldValue;
        /// <summary>
        /// Dotted path name of the property whose run is open. It is not cleared when a run ends,
        /// only overwritten by the next one.
        /// </summary>
        private string? _pendingProperty;

        // ── Prevents history recording during undo/redo replay ────────────────
        private bool _suppressHistory;

        /// <summary>
        /// These commands only drive _history; the actual value write happens in OnUndo and OnRedo,
        /// through the history's events.
        /// </summary>
        public IRelayCommand UndoCommand { get; }
        public IRelayCommand RedoCommand { get; }

        public AppState AppState => _appState;

        // ── State ─────────────────────────────────────────────────────────────

        [ObservableProperty] private SceneConfig currentSceneConfig = new();
        [ObservableProperty] private bool isBackgroundExpanded = true;

        [ObservableProperty] private bool isSunSkyEnvironmentExpanded = false;
        [ObservableProperty] private bool isWebGLExpanded = true;
        [ObservableProperty] private bool isArVrExperienceExpanded = false;
        [ObservableProperty] private bool isSceneFogExpanded = false;
        [ObservableProperty] private bool isOverrideMaterialExpanded = false;
        /// <summary>
        /// Preview of the chosen environment image, or null when no existing file path is set.
        /// </summary>
        [ObservableProperty] private Bitmap? envMapImage;

        /// <summary>
        /// Background-type flags derived from EnvMap.SceneUseBckg by RefreshEnvMap and
        /// CurrentEnv_PropertyChanged. ScreenSphereMap sets both IsBckgScreen and IsBckgSphere.
        /// </summary>
        [ObservableProperty] private bool isBckgColor = false;
        [ObservableProperty] private bool isBckgScreen = false;
        [ObservableProperty] private bool isBckgSphere = false;

        /// <summary>
        /// Override-material flags derived from OverrideMaterial.SceneUseOverrideMtlType. A type
        /// matching none of the listed cases leaves all three false.
        /// </summary>
        [ObservableProperty] private bool isPhisical = false;
        [ObservableProperty] private bool isPong = false;
        [ObservableProperty] private bool isDepthOrNormal = false;

        /// <summary>
        /// Raised after UpdateSceneAsync completes without throwing, so subscribers can reload the
        /// rebuilt scene.
        /// </summary>
        public event Action? RequestReload;

        // ── Constructor ───────────────────────────────────────────────────────

        public SceneSetupViewModel(AppState appState,
            IProjectCreator projectCreator,
            ISceneCreator sceneCreator,
            IHtmlCreator htmlCreator)
        {
            _appState = appState;
            // Hands the view model's config to AppState before the saved user settings are applied
            // to it.
            _appState.CurrentSceneConfig = CurrentSceneConfig;
            _appState.ProjectLoaded += SyncFromAppState;

            // Apply saved settings to the in-memory defaults before any UI renders.
            // This runs before wiring PropertyChanged handlers, so it won't
            // trigger a scene rebuild or history entries.
            UserSettingsMapper.ApplyToScene(
                SettingsManager.CurrentSettings.UserSettings,
                CurrentSceneConfig);

            _projectCreator = projectCreator;
            _sceneCreator = sceneCreator;
            _htmlCreator = htmlCreator;

            // These sub-object handlers drive the preview, the flags and the AppState hand-off
            // only; they record no history.
            CurrentSceneConfig.EnvMap.PropertyChanged += CurrentEnv_PropertyChanged;
            CurrentSceneConfig.OverrideMaterial.PropertyChanged += CurrentOverrideMaterial_PropertyChanged;

            // CanExecute reads the history's state, and it is re-evaluated only when
            // NotifyCanExecuteChanged is called after a push or a replay.
            UndoCommand = new RelayCommand(() => _history.Undo(), () => _history.CanUndo());
            RedoCommand = new RelayCommand(() => _history.Redo(), () => _history.CanRedo());

            _history.UndoHappened += OnUndo;
            _history.RedoHappened += OnRedo;
            // PropertyChanging must fire before PropertyChanged for the same edit, because the
            // first stores the starting value that the second's timer later records.
            CurrentSceneConfig.PropertyChanging += Current_PropertyChanging;
            CurrentSceneConfig.PropertyChanged += CurrentSceneConfig_PropertyChanged;
        }

        /// <summary>
        /// Runs on AppState.ProjectLoaded. It adopts the loaded config, or creates an empty one and
        /// gives it to AppState when none is set, then rewires the handlers and recomputes the
        /// derived state.
        /// </summary>
        private void SyncFromAppState()
        {
            if (_appState.CurrentSceneConfig != null)
                CurrentSceneConfig = _appState.CurrentSceneConfig;
            else
            {
                CurrentSceneConfig = new SceneConfig();
                _appState.CurrentSceneConfig = CurrentSceneConfig;   // prime AppState
            }
            // Each handler is removed before it is added. If the same config instance comes back,
            // it stays subscribed once and its edits are not recorded twice.
            CurrentSceneConfig.PropertyChanging -= Current_PropertyChanging;
            CurrentSceneConfig.PropertyChanged -= CurrentSceneConfig_PropertyChanged;
            CurrentSceneConfig.PropertyChanging += Current_PropertyChanging;
            CurrentSceneConfig.PropertyChanged += CurrentSceneConfig_PropertyChanged;
            CurrentSceneConfig.EnvMap.PropertyChanged -= CurrentEnv_PropertyChanged;
            CurrentSceneConfig.EnvMap.PropertyChanged += CurrentEnv_PropertyChanged;
            CurrentSceneConfig.OverrideMaterial.PropertyChanged -= CurrentOverrideMaterial_PropertyChanged;
            CurrentSceneConfig.OverrideMaterial.PropertyChanged += CurrentOverrideMaterial_PropertyChanged;

            // The config was swapped without its sub-object events firing, so the preview and
            // flags are recomputed directly.
            RefreshEnvMap();
            RefreshOverrideMaterial();
        }

        private async void CurrentSceneConfig_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            AddToHistoryWhenChanged(sender, e);
        }

        /// <summary>
        /// Applies the same checks as CurrentEnv_PropertyChanged to both the image path and the
        /// background type at once. A path whose file does not exist clears the preview instead of
        /// being decoded.
        /// </summary>
        private void RefreshEnvMap()
        {
            string? path = CurrentSceneConfig.EnvMap.SceneImgBckgPath;
            if (path != null && File.Exists(path))
                DrawImagePreview(path);
            else
                EnvMapImage = null;

            // Keep background-type flags in sync
            int bkgType = CurrentSceneConfig.EnvMap.SceneUseBckg;
            IsBckgColor = (bkgType == (int)BckgType.Color);
            IsBckgScreen = (bkgType == (int)BckgType.ScreenMap
                            || bkgType == (int)BckgType.ScreenSphereMap);
            IsBckgSphere = (bkgType == (int)BckgType.ScreenSphereMap);
        }

        private void RefreshOverrideMaterial()
        {
            // Keep material-type flags in sync
            int materialType =
                CurrentSceneConfig.OverrideMaterial.SceneUseOverrideMtlType;
            IsPhisical = (materialType == (int)OverrideMtlType.Standard
                          || materialType == (int)OverrideMtlType.Physical);
            IsPong = (materialType == (int)OverrideMtlType.Phong);
            // Normal and Depth materials take no colour.
            IsDepthOrNormal = (materialType == (int)OverrideMtlType.Normal
                               || materialType == (int)OverrideMtlType.Depth);
        }

        // ── Resolve a dotted property path down to its parent object + PropertyInfo ─
        private static (object? target, PropertyInfo? prop) ResolvePropertyPath(
            object root, string path)
        {
            // Example: for "EnvMap.SceneUseBckg", the loop finds EnvMap on the SceneConfig and
            // steps into its value, then finds SceneUseBckg on that object and returns (the EnvMap
            // object, SceneUseBckg), so callers read or set the leaf on its parent. A missing
            // property or a null intermediate object yields (null, null).
            var parts = path.Split('.');
            object? obj = root;
            PropertyInfo? prop = null;

            foreach (var part in parts)
            {
                if (obj == null) return (null, null);
                prop = obj.GetType().GetProperty(part);
                if (prop == null) return (null, null);

                // Drill into nested objects for the next segment
                if (part != parts.Last())
                    obj = prop.GetValue(obj);
            }

            // For a single-segment name, obj is still root, so the property is read on the config
            // itself.
            return (obj, prop);
        }

        /// <summary>
        /// Called for each SceneConfig PropertyChanged. It never records directly but schedules the
        /// entry through the 400 ms timer, restarting it on every change, so only the value after
        /// the last change in a burst is recorded.
        /// </summary>
        private async void AddToHistoryWhenChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Writes made during undo/redo replay must not add entries.
            if (_suppressHistory) return;
            if (sender is not SceneConfig sceneConfig) return;
            if (string.IsNullOrEmpty(e.PropertyName)) return;

            var (target, prop) = ResolvePropertyPath(sceneConfig, e.PropertyName);
            if (target == null || prop == null) return;

            // Example: a slider starting at 1 is dragged to 5 and back to 1. PropertyChanging
            // stored 1, so the final 1 equals it, the timer is stopped and nothing is recorded.
            var newValue = prop.GetValue(target);
            // If the value has come back to where the run started, the run ends here and its
            // pending timer is stopped, so a round trip leaves no entry.
            if (_pendingOldValue != null && Equals(_pendingOldValue, newValue))
            {
                _debounceTimer?.Stop();
                _isDragging = false;
                _pendingOldValue = null;
                return; // no actual change
            }

            _debounceTimer?.Stop();
            // A new timer is made for each change. Its Tick closure captures this event's property
            // name and newValue, while _pendingOldValue is read only when the timer fires.
            _debounceTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(400) };
            // Fires 400 ms after the last change, recording 1→5 for a drag that stops at 5 as one
            // entry, then closes the run.
            _debounceTimer.Tick += (_, _) =>
            {
                PushPropertyChange(e.PropertyName, _pendingOldValue, newValue);
                _isDragging = false;
                _pendingOldValue = null;
                _debounceTimer.Stop();
            };
            _debounceTimer.Start();
        }

        /// <summary>
        /// Opens a run by capturing the property's value just before it changes; later changes to
        /// the same property only extend that run.
        /// </summary>
        private void Current_PropertyChanging(object? sender, System.ComponentModel.PropertyChangingEventArgs e)
        {
            if (_suppressHistory) return;
            // Capture starting value the first time — ignore subsequent ones of the same
            // property while a drag sequence is in progress.
            if (_isDragging && e.PropertyName == _pendingProperty) return;

            if (sender is SceneConfig sceneConfig)
            {
                // Another property while one is pending: the pending change is recorded first.
                if (_isDragging)
                {
                    // The pending run is closed at once with the pending property's current value,
                    // so switching to another property within 400 ms keeps the first edit. The
                    // stopped timer then never records it a second time.
                    _debounceTimer?.Stop();
                    _isDragging = false;
                    var (pendingTarget, pendingProp) = ResolvePropertyPath(sceneConfig, _pendingProperty!);
                    PushPropertyChange(_pendingProperty!, _pendingOldValue, pendingProp?.GetValue(pendingTarget));
                }

                var (target, prop) = ResolvePropertyPath(sceneConfig, e.PropertyName);
                if (target == null || prop == null) return;

                // Read before the setter runs, so this is the old value that the timer's entry
                // pairs with the final one.
                _pendingOldValue = prop.GetValue(target);
                _pendingProperty = e.PropertyName;
                _isDragging = true;
            }
        }

        // ── History plumbing ──────────────────────────────────────────────────────

        private void PushPropertyChange(string propertyName,
            object? oldValue,
            object? newValue)
        {
            // A change to or from null, or one without a property name, leaves no entry.
            if (string.IsNullOrEmpty(propertyName) || oldValue == null || newValue == null)
                return;

            // Capture old + new and push — one entry per real user change.
            var change = new PropertyChange(propertyName, oldValue, newValue);
            // One entry per run of edits, not one per intermediate value.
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
        /// Replays one history entry by writing its old value (undo) or new value (redo) through
        /// the same dotted path it was recorded under.
        /// </summary>
        private void ApplyPropertyChange(PropertyChange change, bool isUndo)
        {
            try
            {
                // Set before the write so the PropertyChanging and PropertyChanged handlers ignore
                // it. The finally block clears it even when resolution fails and returns early, or
                // when the setter throws.
                _suppressHistory = true;
                var (target, prop) = ResolvePropertyPath(CurrentSceneConfig, change.PropertyName);
                if (target == null || prop == null) return;
                var value = isUndo ? change.OldValue : change.NewValue;
                prop.SetValue(target, value);

                // After an undo the entry is handed to AddRedoItem, and after a redo to
                // AddUndoItem, so it can be replayed in the opposite direction.
                if (isUndo) _history.AddRedoItem(change);
                else _history.AddUndoItem(change);
            }
            finally
            {
                _suppressHistory = false;
                UndoCommand.NotifyCanExecuteChanged(); RedoCommand.NotifyCanExecuteChanged();
            }
        }

        // ── Env map helpers ───────────────────────────────────────────────────

        private void DrawImagePreview(string imagePath)
        {
            // Example: "Sky.HDR" gives "hdr". A name with no extension gives an empty string and
            // takes the Bitmap branch.
            string ext = Path.GetExtension(imagePath)?.TrimStart('.').ToLowerInvariant() ?? "";
            // Records the path under the "sceneEnv" key in EnvMapHelper's reference map.
            EnvMapHelper.SetReferenceMap("sceneEnv", imagePath);
            // HDR, HDRI and EXR files are not decoded by Bitmap; their preview is built by
            // PreviewImageHelper at 200 by 150.
            if (ext == "hdri" || ext == "hdr" || ext == "exr")
                EnvMapImage = PreviewImageHelper.CreatePrevImgHdrExr(ext, 200, 150);
            else
                EnvMapImage = new Bitmap(imagePath);
        }

        /// <summary>
        /// Reacts to EnvMap edits: a path change redraws or clears the preview, and a
        /// background-type change recomputes the three flags.
        /// </summary>
        private void CurrentEnv_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SceneImgBckgPath" || e.PropertyName == "EnvMap")
            {
                string? path = CurrentSceneConfig.EnvMap.SceneImgBckgPath;
                if (path != null && File.Exists(path))
                    DrawImagePreview(path);
                else
                    EnvMapImage = null;
            }

            if (e.PropertyName == "SceneUseBckg")
            {
                int bkgType = CurrentSceneConfig.EnvMap.SceneUseBckg;
                IsBckgColor = (bkgType == (int)BckgType.Color);
                IsBckgScreen = (bkgType == (int)BckgType.ScreenMap || bkgType == (int)BckgType.ScreenSphereMap);
                IsBckgSphere = (bkgType == (int)BckgType.ScreenSphereMap);
            }
            // Runs for every EnvMap property, not only the ones handled above.
            _appState.CurrentSceneConfig = CurrentSceneConfig;
        }

        /// <summary>
        /// Follows the same pattern for OverrideMaterial: only the type property recomputes the
        /// flags, while every change is handed to AppState.
        /// </summary>
        private void CurrentOverrideMaterial_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SceneUseOverrideMtlType")
            {
                int materialType = CurrentSceneConfig.OverrideMaterial.SceneUseOverrideMtlType;
                IsPhisical = (materialType == (int)OverrideMtlType.Standard || materialType == (int)OverrideMtlType.Physical);
                IsPong = (materialType == (int)OverrideMtlType.Phong);
                IsDepthOrNormal = (materialType == (int)OverrideMtlType.Normal || materialType == (int)OverrideMtlType.Depth);
            }
            _appState.CurrentSceneConfig = CurrentSceneConfig;
        }

        // ── Commands ──────────────────────────────────────────────────────────

        [RelayCommand]
        private async Task LoadEnvMap()
        {
            // Without a top-level storage provider no dialog can be shown, so the command does
            // nothing.
            var topLevel = App.TopLevel;
            if (topLevel?.StorageProvider == null) return;
            var storageProvider = topLevel.StorageProvider;
            var dialogResult = await storageProvider.OpenFilePickerAsync(
                new FilePickerOpenOptions
                {
                    Title = "Open Image",
                    AllowMultiple = false,
                    FileTypeFilter = new[]
                    {
                        new FilePickerFileType("Select Environment Image")
                        {
                            // The second filter, All, lets any file be picked; the extension test
                            // below decides only how the preview is built.
                            Patterns = new[] { "*.bmp", "*.jpg", "*.png", "*.hdr", "*.hdri", "*.exr","*.gif"}
                        },
                        FilePickerFileTypes.All
                    }
                });
            // Cancelling the dialog returns no files and leaves the current image in place.
            if (dialogResult == null || !dialogResult.Any()) return;

            var file = dialogResult.First();
            // This is the path of the image loaded before, whose copy in the project is deleted
            // below. It is read before the new path is assigned.
            string oldPath = CurrentSceneConfig.EnvMap.SceneImgBckgPath;
            string dialogFilePath = file.TryGetLocalPath();
            // The extension is taken before the empty-path check. A picked item with no local path
            // gives an empty extension here and then returns without changes.
            string ext = Path.GetExtension(dialogFilePath)?.TrimStart('.').ToLowerInvariant() ?? "";
            if (string.IsNullOrEmpty(dialogFilePath)) return;

            // Any exception from the deletion, the path assignment or the preview decode is caught
            // below and reported in a dialog rather than propagated.
            try
            {
                // The previous image's copy is deleted only when another image is picked and no
                // other "sceneEnv" reference still uses it.
                if (!string.IsNullOrEmpty(oldPath) && oldPath != dialogFilePath && File.Exists(oldPath) &&
                    !EnvMapHelper.IsFileInUse(oldPath, "sceneEnv"))
                    _projectCreator.FileDelete(oldPath, ProjectCreator.FoldersToCopy[4]);

                CurrentSceneConfig.EnvMap.SceneImgBckgPath = dialogFilePath;
                _appState.CurrentSceneConfig = CurrentSceneConfig;
                EnvMapHelper.SetReferenceMap("sceneEnv", dialogFilePath);

                // Follows the same preview rules as DrawImagePreview.
                if (ext == "hdri" || ext == "hdr" || ext == "exr")
                    EnvMapImage = PreviewImageHelper.CreatePrevImgHdrExr(ext, 200, 150);
                else
                    EnvMapImage = new Bitmap(dialogFilePath);
            }
            catch (Exception ex)
            {
                await DialogHelper.ShowMessage(
                    "Cannot read file from disk. Original error: " + ex.Message,
                    "Error Loading Env Map");
            }
        }

        [RelayCommand]
        private async Task RemoveEnvMap()
        {
            // With no image set, nothing happens. Otherwise the project copy is deleted unless
            // IsFileInUse reports it still referenced, and then the path, the "sceneEnv" reference
            // and the preview are cleared.
            if (CurrentSceneConfig.EnvMap?.SceneImgBckgPath != null)
            {
                if (!EnvMapHelper.IsFileInUse(CurrentSceneConfig.EnvMap.SceneImgBckgPath, "sceneEnv"))
                    _projectCreator.FileDelete(CurrentSceneConfig.EnvMap.SceneImgBckgPath, ProjectCreator.FoldersToCopy[4]);

                CurrentSceneConfig.EnvMap.SceneImgBckgPath = null!;
                _appState.CurrentSceneConfig = CurrentSceneConfig;
                EnvMapHelper.SetReferenceMap("sceneEnv", null);
                EnvMapImage = null;
            }
        }

        [RelayCommand]
        private async Task UpdateScene()
        {
            // IsBusy is reset however the update ends; a failure is reported.
            _appState.IsBusy = true;
            try
            {
                await _sceneCreator.UpdateSceneAsync();
                RequestReload?.Invoke();
            }
            catch (Exception ex)
            {
                await DialogHelper.ShowMessage(
                    "Scene update failed. Original error: " + ex.Message,
                    "Error Updating Scene");
            }
            finally
            {
                _appState.IsBusy = false;
            }
        }

        [RelayCommand]
        private async Task OpenPostProcessing()
        {
            // The view model comes from the service container, while a new window is created on
            // every call and linked both ways: as the window's DataContext and as the view model's
            // HostWindow.
            var vm = App.Services.GetRequiredService<PostProcessingViewModel>();
            _postProcessing = new PostProcessing { DataContext = vm };
            vm.HostWindow = _postProcessing;
            // Without a top-level window, the new window is created and wired but not shown.
            if (App.TopLevelWindow != null)
            {
                _postProcessing.Topmost = true;
                _postProcessing.Show();
            }
        }
    }

}
