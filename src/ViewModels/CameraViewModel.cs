/*
 * Holds the camera settings being edited, keeps them shared with AppState, and records their edits
 * for undo and redo. Before a value changes, the PropertyChanging handler notes the property and
 * its old value. After the change, the PropertyChanged handler restarts a 400 ms timer, and when
 * the timer fires one entry goes into the history. Undo and redo write values back by reflection,
 * with the history handlers muted while they do so. Two commands either rebuild the scene camera
 * or read position and target from a browser reply.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AldeZa.Helpers;
using AldeZa.Models;
using AldeZa.Services;

namespace AldeZa.ViewModels
{
    public partial class CameraViewModel : ViewModelBase, IUndoable
    {
        /// <summary>
        /// Shared state; the constructor, the project-load sync and every property change write
        /// this view model's config into it, so both point at the same instance.
        /// </summary>
        private readonly AppState _appState;
        public AppState AppState => _appState;
        private readonly ICameraCreator _cameraCreator;
        private readonly IProjectCreator _projectCreator;

        /// <summary>
        /// Replaced whole on project load; handlers are attached again to each new instance.
        /// </summary>
        [ObservableProperty]
        public partial CameraConfig CurrentCameraConfig { get; set; } = new();
        [ObservableProperty] 
        public partial bool IsPerspectiveExpanded { get; set; } = true;
        [ObservableProperty]
        public partial bool IsOrthoExpanded { get; set; }
        [ObservableProperty]
        public partial bool IsStereoExpanded { get; set; }


        /// <summary>
        /// Command to enable Undo in binding
        /// </summary>
        public IRelayCommand UndoCommand { get; }

        /// <summary>
        /// Command to enable Redo in binding
        /// </summary>
        public IRelayCommand RedoCommand { get; }


        /// <summary>
        /// Holds PropertyChange entries, each a property name with its old and new values.
        /// </summary>
        private readonly UndoRedoClass<PropertyChange> _history = new();
        /// <summary>
        /// Created anew for each change and replaced by the next change, so only the latest burst
        /// has a live timer.
        /// </summary>
        private DispatcherTimer _debounceTimer;
        /// <summary>
        /// True from the first PropertyChanging of a burst until its entry is recorded or the
        /// property returns to its starting value.
        /// </summary>
        private bool _isDragging;
        /// <summary>
        /// The value from before the burst began, kept across the burst's later changes.
        /// </summary>
        private object _pendingOldValue;
        private string _pendingProperty;
        /// <summary>
        /// Set only while undo or redo writes a value, so that write is not recorded as a new edit.
        /// </summary>
        private bool _suppressHistory;
        
        /// <summary>
        /// Raised only after a successful scene camera update.
        /// </summary>
        public event Action RequestReload;
        /// <summary>
        /// Set from outside; returns the raw camera string that CamDataFromBrowser parses.
        /// </summary>
        public Func<Task<string>> RequestCamIOData { get; set;}

        public CameraViewModel(AppState appState, ICameraCreator cameraCreator, IProjectCreator projectCreator)
        {
            _appState = appState;
            // Publishes the starting config before any project is loaded.
            _appState.CurrentCameraConfig = CurrentCameraConfig;
            _appState.ProjectLoaded += SyncFromAppState;
            _cameraCreator = cameraCreator;
            _projectCreator = projectCreator;

            // The CanExecute delegates are only evaluated when the commands are asked to re-query,
            // which each change of the history does.
            UndoCommand = new RelayCommand(() => { _history.Undo(); }, _history.CanUndo);
            RedoCommand = new RelayCommand(() => { _history.Redo(); }, _history.CanRedo);
            _history.UndoHappened += OnUndo;
            _history.RedoHappened += OnRedo;
            AttachCameraHandlers(CurrentCameraConfig);
        }

        /// <summary>
        /// If AppState already has a config, this view model adopts it; if not, a fresh config is
        /// created and published back, so both sides share one instance.
        /// </summary>
        private void SyncFromAppState()
        {
            if (_appState.CurrentCameraConfig != null)
                CurrentCameraConfig = _appState.CurrentCameraConfig;
            else
            {
                CurrentCameraConfig = new CameraConfig();
                _appState.CurrentCameraConfig = this.CurrentCameraConfig; 
            }
            
            AttachCameraHandlers(CurrentCameraConfig);

        }

        /// <summary>
        /// Removing each handler before adding it means that attaching the same config twice still
        /// leaves one subscription per event.
        /// </summary>
        private void AttachCameraHandlers(CameraConfig config)
        {
            config.PropertyChanging -= Current_PropertyChanging;
            config.PropertyChanging += Current_PropertyChanging;

            config.PropertyChanged -= CurrentCameraConfig_PropertyChanged; // safety
            config.PropertyChanged += CurrentCameraConfig_PropertyChanged;
        }

        /// <summary>
        /// Keeps CamOrtoFrustum in step with the two flags, then feeds the change to the history
        /// and republishes the config. For example, CamUseCustomFrustum true with CamUseAspect
        /// false selects the Calculated Camera Aspect expression, and CamUseCustomFrustum false
        /// selects the container-size expression whatever CamUseAspect is.
        /// </summary>
        private void CurrentCameraConfig_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "CamUseCustomFrustum" || e.PropertyName == "CamUseAspect")
            {
                if(CurrentCameraConfig.CamUseCustomFrustum)
                {
                    if (CurrentCameraConfig.CamUseAspect){
                        CurrentCameraConfig.CamOrtoFrustum =
                            "Custom Camera Aspect * Frustum Size / -2, Custom Camera Aspect * Frustum Size / 2, Frustum Size / 2, Frustum Size / -2";
                        
                    }
                    else{
                        CurrentCameraConfig.CamOrtoFrustum =
                            "Calculated Camera Aspect * Frustum Size / -2, Calculated Camera Aspect * Frustum Size / 2, Frustum Size / 2, Frustum Size / -2";
                    }
                }
                else
                {
                    CurrentCameraConfig.CamOrtoFrustum =
                        "container.offsetWidth / -2, container.offsetWidth / 2, container.offsetHeight / 2, container.offsetHeight / -2";
                }
            }
            
            // Runs for every property, even during undo or redo, where only the history step is
            // skipped by _suppressHistory.
            AddToHistoryWhenChanged(sender, e);
            _appState.CurrentCameraConfig = CurrentCameraConfig;
            
        }

        /// <summary>
        /// Property values are read by reflection from the name in the event, so any public
        /// CameraConfig property can be recorded without code for each one.
        /// </summary>
        private async void AddToHistoryWhenChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (_suppressHistory) return;
            if (sender is not CameraConfig cfg || string.IsNullOrEmpty(e.PropertyName))
                return;

            var prop = cfg.GetType().GetProperty(e.PropertyName);
            if (prop == null) return;

            object newValue = prop.GetValue(cfg);
            
            // A property other than the pending one had its entry recorded already, when the
            // pending one began to change.
            if (e.PropertyName != _pendingProperty) return;

            // A pending old value equal to the new one means the property came back to where it
            // started within the window: the burst ends and nothing is recorded.
            if (_pendingOldValue != null
                && Equals(_pendingOldValue, newValue))
            {
                _debounceTimer?.Stop();
                _isDragging = false;
                _pendingOldValue = null;
                _pendingProperty = null;
                return;
            }
            // Each change restarts the 400 ms window, so a run of rapid changes of one property such
            // as a slider drag becomes one history entry when the timer finally fires.
            _debounceTimer?.Stop();
            _debounceTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(400)
            };

            // The handler captures this call's newValue, so the entry pairs the value from before
            // the burst with the last value the burst set.
            _debounceTimer.Tick += (_, _) =>
            {
                PushPropertyChange(
                    e.PropertyName,
                    _pendingOldValue,
                    newValue);

                _isDragging = false;
                _pendingOldValue = null;
                _pendingProperty = null;
                _debounceTimer.Stop();
            };

            _debounceTimer.Start();
            
        }

        /// <summary>
        /// Runs before each change, while the old value can still be read.
        /// </summary>
        private void Current_PropertyChanging(object? sender, PropertyChangingEventArgs e)
        {
            if (_suppressHistory)
                return;
            
            // Later changes in the same burst keep the first old value.
            if (_isDragging && e.PropertyName == _pendingProperty)
                return;
            
            if (sender is CameraConfig cfg)
            {
                var prop = cfg.GetType().GetProperty(e.PropertyName);
                if (prop == null) return;

                // A change of another property ends the pending burst: its entry is recorded first.
                if (_isDragging)
                {
                    _debounceTimer?.Stop();
                    // The pending property's value is read now, because its timer will no longer
                    // fire.
                    PushPropertyChange(_pendingProperty, _pendingOldValue, cfg.GetType().GetProperty(_pendingProperty)!.GetValue(cfg));
                }

                _pendingOldValue = prop.GetValue(cfg);
                _pendingProperty = e.PropertyName;
                _isDragging = true;
            }
        }

        /// <summary>
        /// Changes to or from null, or with no name, are dropped, so such values never reach the
        /// history.
        /// </summary>
        private void PushPropertyChange(string propertyName, object? oldValue, object? newValue)
        {
            if (string.IsNullOrEmpty(propertyName) || oldValue == null || newValue == null) 
                return;

            var change = new PropertyChange(propertyName, oldValue, newValue);
            _history.AddItem(change);
            // Both commands are asked to re-query so their enabled state follows the new history.
            UndoCommand.NotifyCanExecuteChanged(); RedoCommand.NotifyCanExecuteChanged();
        }

        private void OnUndo(object sender, UndoRedoEventArgs e)
        {
            if (e.CurrentItem is PropertyChange change)
                ApplyPropertyChange(change, isUndo: true);
        }

        private void OnRedo(object sender, UndoRedoEventArgs e)
        {
            if (e.CurrentItem is PropertyChange change)
                ApplyPropertyChange(change, isUndo: false);
        }

        /// <summary>
        /// Writes the stored old or new value back by reflection, with the history handlers muted.
        /// The finally block clears the flag and refreshes both commands even when the property is
        /// not found and the method returns early.
        /// </summary>
        private void ApplyPropertyChange(PropertyChange change, bool isUndo)
        {
            try
            {
                _suppressHistory = true;

                var prop = CurrentCameraConfig.GetType().GetProperty(change.PropertyName);
                if (prop == null) return;

                var valueToSet = isUndo ? change.OldValue : change.NewValue;
                prop.SetValue(CurrentCameraConfig, valueToSet);
                // The applied change goes back to the history as a redo item after an undo, or as
                // an undo item after a redo, so it can be applied the other way next time.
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
        private async Task UpdateSceneCamera()
        {
            // The busy flag is cleared however the update ends; a failed update is reported.
            _appState.IsBusy = true;
            try
            {
                await _cameraCreator.UpdateSceneCameraAsync();
                // Reached only if the update did not throw.
                RequestReload?.Invoke();
            }
            catch (Exception ex)
            {
                await Helpers.DialogHelper.ShowMessage("Cannot update the scene camera. Original error: " + ex.Message, "Camera not updated");
            }
            finally
            {
                _appState.IsBusy = false;
            }
        }

        /// <summary>
        /// Reads camera position and target from a browser reply into the shared config, as long as
        /// a project has a path.
        /// </summary>
        [RelayCommand]
        private async Task CamDataFromBrowser()
        {
            if (string.IsNullOrEmpty(_projectCreator.CurrentProject.FullPath))
            {
                await Helpers.DialogHelper.ShowMessage("Please create project first.", "Project not created");
                return;
            }
            
            // With no provider set, the command does nothing and shows no message.
            if (RequestCamIOData == null)
                return;
            
            string camValuesString = await RequestCamIOData.Invoke();

            // The browser reply must contain a "Pos:" section and three sections in all; anything
            // else is reported as no data rather than parsed.
            if (string.IsNullOrEmpty(camValuesString) || !camValuesString.Contains("Pos:") || camValuesString.Split("@@").Length < 3)
            {
                await Helpers.DialogHelper.ShowMessage(
                    "Data list is empty! Make sure you set your camera position.", "No Data");
                return;
            }

            // Quotes are stripped before the split so that the numbers parse.
            camValuesString = camValuesString.Replace("\"", string.Empty);
            // Sections are split on "@@": section 0 holds the position and section 2 the target;
            // section 1 is not read. For example, "Pos:1.5,2,3@@x@@Targ:0,0,0" sets the position
            // to (1.5, 2, 3) and the target to (0, 0, 0).
            var camValuesList = camValuesString.Split("@@");
            
            var camPos = camValuesList[0].Replace("Pos:",string.Empty).Split(',');
            // Invariant culture means a period is the decimal mark whatever the system locale;
            // text that is not a number makes double.Parse throw.
            _appState.CurrentCameraConfig.CamPosX = double.Parse(camPos[0], CultureInfo.InvariantCulture);
            _appState.CurrentCameraConfig.CamPosY = double.Parse(camPos[1], CultureInfo.InvariantCulture);
            _appState.CurrentCameraConfig.CamPosZ = double.Parse(camPos[2], CultureInfo.InvariantCulture);
            
            // The text after "Targ:" must hold three comma-separated numbers in X, Y, Z order.
            var camTarg = camValuesList[2].Replace("Targ:",string.Empty).Split(',');
            _appState.CurrentCameraConfig.CamTargetPosX = double.Parse(camTarg[0], CultureInfo.InvariantCulture);
            _appState.CurrentCameraConfig.CamTargetPosY = double.Parse(camTarg[1], CultureInfo.InvariantCulture);
            _appState.CurrentCameraConfig.CamTargetPosZ = double.Parse(camTarg[2], CultureInfo.InvariantCulture);
            
        }
        
    }
}
