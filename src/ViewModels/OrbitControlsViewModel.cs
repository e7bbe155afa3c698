/*
 * Drives the camera-control panel for a shared Navigation object. It maps the chosen control type
 * to three visibility flags, switches drag controls on or off, and writes the Navigation back into
 * AppState after each change. Changes to Navigation properties are recorded for undo and redo.
 * PropertyChanging captures the value at the start of a burst, and each PropertyChanged restarts a
 * 400 ms timer. When the timer fires, one change is recorded from the burst's start value to its
 * last value. Undo and redo set values back through reflection, with recording turned off while
 * they do.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AldeZa.Helpers;
using AldeZa.Models;
using AldeZa.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;


namespace AldeZa.ViewModels
{
    public partial class OrbitControlsViewModel : ViewModelBase, IUndoable
    {
        /// <summary>
        /// Shared with the rest of the app; CurrentNav is reassigned here after most edits so that
        /// other parts see the current Navigation instance.
        /// </summary>
        private readonly AppState _appState;
        private readonly INavigationCreator _navCreator;

        public AppState AppState => _appState;

        [ObservableProperty]
        public partial Navigation CurrentNav { get; set; } = new();

        [ObservableProperty]
        public partial bool AddDragControls { get; set; }
        /// <summary>
        /// The first entry is a placeholder: it matches none of the three names, so choosing it
        /// leaves every visibility flag false.
        /// </summary>
        public ObservableCollection<string> AvailableControls { get; } = new()
        {
            "Select Control Type",
            "Orbit Controls",
            "TrackBall Controls",
            "Arcball Controls"
        };

        /// <summary>
        /// The constructor's ProjectInfo handler and AttachNavHandlers re-raise this property,
        /// because it has no backing field to notify on its own.
        /// </summary>
        public bool IsDragEnabled => _appState.ProjectInfo != null;

        /// <summary>
        /// Raised after a successful controls update and after a user toggle of drag controls, but
        /// not while a project load is being synced.
        /// </summary>
        public event Action RequestReload;

        [ObservableProperty]
        public partial bool OrbitVisible { get; set; }
        [ObservableProperty]
        public partial bool TrackBallVisible { get; set; }
        [ObservableProperty]
        public partial bool ArcballVisible { get; set; }
        /// <summary>
        /// Holds PropertyChange items; its Undo and Redo raise UndoHappened and RedoHappened, which
        /// are handled by OnUndo and OnRedo.
        /// </summary>
        readonly UndoRedoClass<PropertyChange> _history = new();
        public IRelayCommand UndoCommand { get; }
        public IRelayCommand RedoCommand { get; }
        [ObservableProperty]
        public partial string SelectedControlType { get; set; } = "Select Control Type";
        public OrbitControlsViewModel(AppState appState, INavigationCreator navCreator)
        {
            _appState = appState;
            // Both sides start on the same Navigation instance, so edits made here are seen
            // through AppState before any project loads.
            _appState.CurrentNav = CurrentNav;
            _appState.ProjectLoaded += SyncFromAppState;
            // A new project enables the drag option too, not only a loaded one.
            _appState.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(AppState.ProjectInfo)) OnPropertyChanged(nameof(IsDragEnabled)); };
            _navCreator = navCreator;
            UndoCommand = new RelayCommand(() => _history.Undo(), () => _history.CanUndo());
            RedoCommand = new RelayCommand(() => _history.Redo(), () => _history.CanRedo());
            _history.UndoHappened += OnUndo;
            _history.RedoHappened += OnRedo;
            CurrentNav.PropertyChanging += Current_PropertyChanging;
            CurrentNav.PropertyChanged += CurrentNav_PropertyChanged;
        }
        private void SyncFromAppState()
        {
            // Runs on ProjectLoaded. It adopts the project's Navigation, or creates and publishes
            // a new one when AppState has none.
            if (_appState.CurrentNav != null)

                CurrentNav = _appState.CurrentNav;
            else
            {
                CurrentNav = new Navigation();
                _appState.CurrentNav = CurrentNav;
            }
            AttachNavHandlers(CurrentNav);
            // The loaded choice and drag flag reach the view; the drag files are not rewritten here,
            // as the loaded project already holds them.
            _syncing = true;
            SelectedControlType = CurrentNav.SelectedControlType;
            AddDragControls = CurrentNav.UseDragControls;
            _syncing = false;
        }
        /// <summary>
        /// While true, OnAddDragControlsChanged only copies the flag into the Navigation and skips
        /// drag generation and reload.
        /// </summary>
        private bool _syncing;
        private void AttachNavHandlers(Navigation nav)
        {
            if (nav == null) return;
            // Removing each handler before adding it means a Navigation that is attached again
            // still raises each handler only once.
            nav.PropertyChanging -= Current_PropertyChanging;
            nav.PropertyChanging += Current_PropertyChanging;

            nav.PropertyChanged -= CurrentNav_PropertyChanged;
            nav.PropertyChanged += CurrentNav_PropertyChanged;
            OnPropertyChanged(nameof(IsDragEnabled));
        }
        //UndoFunctionality
        internal static (object Parent, PropertyInfo Property) ResolvePropertyPath(object root, string path)
        {
            var parts = path.Split('.');
            object current = root;
            PropertyInfo currentProp = null;

            foreach (var part in parts)
            {
                if (current == null)
                    return (null, null);

                currentProp = current.GetType().GetProperty(part);
                if (currentProp == null)
                    return (null, null);

                if (part != parts.Last())
                    current = currentProp.GetValue(current);
            }

            return (current, currentProp);
        }
        private DispatcherTimer _debounceTimer;
        private bool _isDragging;
        private object _pendingOldValue;
        private string _pendingProperty;
        /// <summary>
        /// Called for every Navigation PropertyChanged. Each call replaces the timer, and the tick
        /// handler captures this call's name and newValue. Example: a slider moves 1→2→3 within 400
        /// ms. 1 is captured on the first PropertyChanging, and 2 and 3 each restart the timer.
        /// After a quiet period, the change (1, 3) is pushed.
        /// </summary>
        private async void AddToHistoryWhenChanged(object sender,
            System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Set by ApplyPropertyChange, so values written by undo or redo never start a new
            // burst.
            if (_suppressHistory) return;
            if (sender is not Navigation nav || string.IsNullOrEmpty(e.PropertyName))
                return;

            var (parent, prop) = ResolvePropertyPath(nav, e.PropertyName);
            if (prop == null) return;

            var newValue = prop.GetValue(parent);
            // If the value has come back to where the burst started, the burst ends here and its
            // pending timer is stopped, so nothing is recorded.
            if (_pendingOldValue != null && Equals(_pendingOldValue, newValue))
            {
                _debounceTimer?.Stop();
                _isDragging = false;
                _pendingOldValue = null;
                return;
            }

            // Stopping the previous timer keeps earlier ticks from pushing intermediate values.
            _debounceTimer?.Stop();
            _debounceTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(400)
            };
            _debounceTimer.Tick += (_, __) =>
            {
                // The old value is read when the timer fires. If the burst was already flushed or
                // cancelled, it is null, and PushPropertyChange records nothing.
                PushPropertyChange(
                    e.PropertyName,
                    _pendingOldValue,
                    newValue
                );
                _isDragging = false;
                _pendingOldValue = null;
                _debounceTimer.Stop();
            };
            _debounceTimer.Start();
        }
        private void Current_PropertyChanging(object sender, System.ComponentModel.PropertyChangingEventArgs e)
        {
            if (_suppressHistory) return;
            // Further changes to the same property keep the old value captured at the burst's
            // start.
            if (_isDragging && e.PropertyName == _pendingProperty) return;

            if (sender is Navigation nav)
            {
                // Another property while one is pending: the pending change is recorded first.
                if (_isDragging)
                {
                    _debounceTimer?.Stop();
                    _isDragging = false;
                    var (pendingParent, pendingProp) = ResolvePropertyPath(nav, _pendingProperty);
                    // The new value comes from the property's current value, because the flushed
                    // burst's last PropertyChanged value is not kept.
                    PushPropertyChange(_pendingProperty, _pendingOldValue, pendingProp?.GetValue(pendingParent));
                }

                var (parent, prop) = ResolvePropertyPath(nav, e.PropertyName);
                if (prop == null) return;

                // The old value is captured only on the first PropertyChanging of a burst;
                // _isDragging blocks later captures of the same property until the timer fires,
                // so intermediate values never reach history.
                _pendingOldValue = prop.GetValue(parent);
                _pendingProperty = e.PropertyName;
                _isDragging = true;
            }
        }
        /// <summary>
        /// Changes to or from null are dropped, so such edits cannot be undone.
        /// </summary>
        private void PushPropertyChange(string propertyName, object oldValue, object newValue)
        {
            if (string.IsNullOrEmpty(propertyName))
                return;

            if (oldValue == null || newValue == null)
                return;

            var change = new AldeZa.Helpers.PropertyChange(propertyName, oldValue, newValue);
            _history.AddItem(change);
            // Refreshes the enabled state of the Undo and Redo commands after the stacks change.
            UndoCommand.NotifyCanExecuteChanged(); RedoCommand.NotifyCanExecuteChanged();
        }
        private void OnUndo(object sender, UndoRedoEventArgs e)
        {
            if (e.CurrentItem is AldeZa.Helpers.PropertyChange change)
            {
                ApplyPropertyChange(change, isUndo: true);
            }
        }
        private void OnRedo(object sender, UndoRedoEventArgs e)
        {
            if (e.CurrentItem is AldeZa.Helpers.PropertyChange change)
            {
                ApplyPropertyChange(change, isUndo: false);
            }
        }
        private bool _suppressHistory;
        /// <summary>
        /// Writes OldValue when undoing or NewValue when redoing onto CurrentNav, then moves the
        /// item to the opposite stack. The finally block clears the suppression flag even on the
        /// early return for an unresolved path.
        /// </summary>
        private void ApplyPropertyChange(AldeZa.Helpers.PropertyChange change, bool isUndo)
        {
            try
            {
                _suppressHistory = true;

                var (parent, prop) = ResolvePropertyPath(CurrentNav, change.PropertyName);
                if (prop == null) return;

                var value = isUndo ? change.OldValue : change.NewValue;
                prop.SetValue(parent, value);
                // An undone change becomes redoable, and a redone change becomes undoable again.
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
        /// Uses the same name-to-flag mapping as OnSelectedControlTypeChanged but leaves
        /// SelectedControlType and the Navigation unchanged.
        /// </summary>
        [RelayCommand]
        async Task SelectControl(string controlType)
        {
            OrbitVisible = false;
            TrackBallVisible = false;
            ArcballVisible = false;

            if (controlType == "Orbit Controls") OrbitVisible = true;
            else if (controlType == "TrackBall Controls") TrackBallVisible = true;
            else if (controlType == "Arcball Controls") ArcballVisible = true;
        }
        private void CurrentNav_PropertyChanged(object sender,
            System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The choice follows the navigation, as when undo or redo sets it there, and setting
            // it recomputes the visibility flags, which are then re-notified.
            if (e.PropertyName == nameof(CurrentNav.SelectedControlType))
            {
                SelectedControlType = CurrentNav.SelectedControlType;
                OnPropertyChanged(nameof(OrbitVisible));
                OnPropertyChanged(nameof(TrackBallVisible));
                OnPropertyChanged(nameof(ArcballVisible));
            }
            if (e.PropertyName == nameof(CurrentNav.UseDragControls))
            {
                AddDragControls = CurrentNav.UseDragControls;
            }
            // Every Navigation property goes through history recording, including
            // SelectedControlType and UseDragControls.
            AddToHistoryWhenChanged(sender, e);
            // Republishes the instance after each change, so AppState observers see the edit.
            _appState.CurrentNav = CurrentNav;
        }

        [RelayCommand]
        async Task UpdateControls()
        {
            // IsBusy is reset however the update ends; a failure is reported.
            _appState.IsBusy = true;
            try
            {
                await _navCreator.UpdateControlsAsync();
                // A reload is requested only when the update finishes without throwing.
                RequestReload?.Invoke();
            }
            catch (Exception ex)
            {
                await DialogHelper.ShowMessage(
                    "Controls update failed. Original error: " + ex.Message,
                    "Error Updating Controls");
            }
            finally
            {
                _appState.IsBusy = false;
            }
        }
        /// <summary>
        /// The flag reaches the Navigation before the sync check, so the model matches the view
        /// during a load too. The echo from CurrentNav_PropertyChanged assigns the same value,
        /// which the generated setter ignores.
        /// </summary>
        async partial void OnAddDragControlsChanged(bool value)
        {
            CurrentNav.UseDragControls = value;
            if (_syncing) return;
            await _navCreator.UseDragControls();
            RequestReload?.Invoke();
            _appState.CurrentNav = CurrentNav;
        }
        /// <summary>
        /// All flags are cleared first, so at most one is true, and a placeholder or unknown name
        /// leaves all three false.
        /// </summary>
        partial void OnSelectedControlTypeChanged(string value)
        {
            OrbitVisible = false;
            TrackBallVisible = false;
            ArcballVisible = false;
            if (value == "Orbit Controls") OrbitVisible = true;
            else if (value == "TrackBall Controls") TrackBallVisible = true;
            else if (value == "Arcball Controls") ArcballVisible = true;
            // Writing to the Navigation raises CurrentNav_PropertyChanged. That handler records
            // the choice for undo and re-notifies the visibility flags.
            CurrentNav.SelectedControlType = value;
            _appState.CurrentNav = CurrentNav;
        }
    }
}
