using System.Collections.ObjectModel;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AldeZa.Helpers;
using AldeZa.Models;
using AldeZa.Services;

namespace AldeZa.ViewModels;

/// <summary>
/// One group of the post-processing list. Key is the group's name in Composer.Order, so the
/// list's order is the order of the passes.
/// </summary>
public abstract class PostProcessingGroupItem(string key, PostProcessingViewModel owner)
{
    public string Key { get; } = key;
    public PostProcessingViewModel Owner { get; } = owner;
}

public class OutlineGroupItem(PostProcessingViewModel owner) : PostProcessingGroupItem("outlineGroup", owner)
{
    public OutlineSettings Outline { get; } = owner.CurrentPP.Outline;
}

public class BloomGroupItem(PostProcessingViewModel owner) : PostProcessingGroupItem("bloomGroup", owner)
{
    public BloomSettings Bloom { get; } = owner.CurrentPP.Bloom;
}

public class AmbOccGroupItem(PostProcessingViewModel owner) : PostProcessingGroupItem("ambOccGroup", owner)
{
    public AmbientOcclusionSettings AO { get; } = owner.CurrentPP.AO;
}

public class AntiAliasingGroupItem(PostProcessingViewModel owner) : PostProcessingGroupItem("antiAliasingGroup", owner)
{
    public AntiAliasingSettings AA { get; } = owner.CurrentPP.AA;
}

public partial class PostProcessingViewModel : ViewModelBase, IUndoable
{
    private readonly AppState _appState;
    private readonly IPostProcessingCreator _postProcessingCreator;
    private readonly UndoRedoClass<PropertyChange> _history = new();
    private bool _suppressHistory;
    private string? _pendingPath;
    private object? _pendingOldValue;

    [ObservableProperty]
    public partial Composer CurrentPP { get; set; } = new();

    /// <summary>The groups as the list shows them; their order is written to CurrentPP.Order.</summary>
    public ObservableCollection<PostProcessingGroupItem> Groups { get; } = [];

    public Window? HostWindow { get; set; }

    public event Action RequestReload;

    public IRelayCommand UndoCommand { get; }
    public IRelayCommand RedoCommand { get; }

    public PostProcessingViewModel(AppState appState, IPostProcessingCreator postProcessingCreator)
    {
        _appState = appState;
        _postProcessingCreator = postProcessingCreator;
        _appState.CurrentPPConfig = CurrentPP;
        _appState.ProjectLoaded += SyncFromAppState;
        UndoCommand = new RelayCommand(_history.Undo, _history.CanUndo);
        RedoCommand = new RelayCommand(_history.Redo, _history.CanRedo);
        _history.UndoHappened += (_, e) => ApplyPropertyChange((PropertyChange)e.CurrentItem, isUndo: true);
        _history.RedoHappened += (_, e) => ApplyPropertyChange((PropertyChange)e.CurrentItem, isUndo: false);
        AttachHandlers(CurrentPP);
        BuildGroups();
    }

    private void SyncFromAppState()
    {
        // A loaded project may supply its own Composer. Otherwise the current one is shared back.
        if (_appState.CurrentPPConfig == null)
            _appState.CurrentPPConfig = CurrentPP;
        else if (!ReferenceEquals(CurrentPP, _appState.CurrentPPConfig))
        {
            CurrentPP = _appState.CurrentPPConfig;
            AttachHandlers(CurrentPP);
        }
        BuildGroups();
    }

    /// <summary>
    /// Lists the groups in CurrentPP.Order; groups the order misses follow in the default order,
    /// and the complete order is written back.
    /// </summary>
    private void BuildGroups()
    {
        PostProcessingGroupItem[] all = [new OutlineGroupItem(this), new BloomGroupItem(this), new AmbOccGroupItem(this), new AntiAliasingGroupItem(this)];
        Groups.Clear();
        foreach (var group in all.OrderBy(g => CurrentPP.Order.IndexOf(g.Key) is var i and >= 0 ? i : int.MaxValue))
            Groups.Add(group);
        // Completing the order is no edit of the user's, so it stays out of history.
        var suppressed = _suppressHistory;
        _suppressHistory = true;
        WriteOrder();
        _suppressHistory = suppressed;
    }

    /// <summary>Moves a dragged group to the place of the group it was dropped on.</summary>
    public void MoveGroup(PostProcessingGroupItem dragged, PostProcessingGroupItem target)
    {
        int from = Groups.IndexOf(dragged), to = Groups.IndexOf(target);
        if (from < 0 || to < 0 || from == to) return;
        Groups.Move(from, to);
        WriteOrder();
    }

    private void WriteOrder()
    {
        var order = Groups.Select(g => g.Key).ToList();
        if (!order.SequenceEqual(CurrentPP.Order))
            CurrentPP.Order = order;
    }

    [RelayCommand]
    private void ResetOutline() => ResetToDefaults(CurrentPP.Outline);

    [RelayCommand]
    private void ResetBloom() => ResetToDefaults(CurrentPP.Bloom);

    [RelayCommand]
    private void ResetGtao() => ResetToDefaults(CurrentPP.AO.GTAO);

    [RelayCommand]
    private void ResetSsao() => ResetToDefaults(CurrentPP.AO.SSAO);

    [RelayCommand]
    private void ResetSao() => ResetToDefaults(CurrentPP.AO.SAO);

    [RelayCommand]
    private void ResetAA() => ResetToDefaults(CurrentPP.AA);

    /// <summary>
    /// Sets each value property back to a new instance's value, through the setters, so views and
    /// history see every change and the instance the Composer forwards from stays in place.
    /// </summary>
    private static void ResetToDefaults<T>(T settings) where T : new()
    {
        var defaults = new T();
        foreach (var prop in typeof(T).GetProperties().Where(p => p.CanWrite && p.PropertyType.IsValueType))
            prop.SetValue(settings, prop.GetValue(defaults));
    }

    [RelayCommand]
    private void Close() => HostWindow?.Close();

    /// <summary>
    /// Writes the passes into the project's web files and reloads the preview. The creator shows
    /// its own message when it refuses (Combined or Stereo camera).
    /// </summary>
    [RelayCommand]
    private async Task<bool> Apply()
    {
        _appState.IsBusy = true;
        try
        {
            if (!await _postProcessingCreator.PostProcessingAddToScene()) return false;
            RequestReload?.Invoke();
            return true;
        }
        finally
        {
            _appState.IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task ApplyAndClose()
    {
        if (await Apply())
            HostWindow?.Close();
    }

    //UndoFunctionality
    private void AttachHandlers(Composer pp)
    {
        // Composer forwards its groups' changes as "AO.UseAO"; the AO methods' settings are one
        // level deeper and are listened to here with their own prefix.
        pp.PropertyChanging += (_, e) => OnChanging(e.PropertyName);
        pp.PropertyChanged += (_, e) =>
        {
            OnChanged(e.PropertyName);
            // The bloom group's Color Intensity is the Camera Views tab's value too; CameraPointsViewModel
            // mirrors it one way, this mirrors it back.
            if (e.PropertyName == nameof(Composer.OverlayColorMultiply) && _appState.CurrentCamPoiConfig?.TweenMeta is { } meta
                && meta.OverlayColorMultiply != pp.OverlayColorMultiply)
                meta.OverlayColorMultiply = pp.OverlayColorMultiply;
        };
        foreach (var (name, child) in new (string, ObservableObject)[] { ("GTAO", pp.AO.GTAO), ("SSAO", pp.AO.SSAO), ("SAO", pp.AO.SAO) })
        {
            child.PropertyChanging += (_, e) => OnChanging($"AO.{name}.{e.PropertyName}");
            child.PropertyChanged += (_, e) => OnChanged($"AO.{name}.{e.PropertyName}");
        }
    }

    private void OnChanging(string path)
    {
        if (_suppressHistory) return;
        var (parent, prop) = OrbitControlsViewModel.ResolvePropertyPath(CurrentPP, path);
        if (prop == null || !prop.CanWrite) return;
        _pendingPath = path;
        _pendingOldValue = prop.GetValue(parent);
    }

    /// <summary>
    /// Records one history entry per change. A change from or to null is never recorded.
    /// </summary>
    private void OnChanged(string path)
    {
        if (_suppressHistory || path != _pendingPath) return;
        var (parent, prop) = OrbitControlsViewModel.ResolvePropertyPath(CurrentPP, path);
        var newValue = prop.GetValue(parent);
        if (_pendingOldValue != null && newValue != null && !Equals(_pendingOldValue, newValue))
        {
            _history.AddItem(new PropertyChange(path, _pendingOldValue, newValue));
            UndoCommand.NotifyCanExecuteChanged(); RedoCommand.NotifyCanExecuteChanged();
        }
        _pendingPath = null;
        _pendingOldValue = null;
    }

    private void ApplyPropertyChange(PropertyChange change, bool isUndo)
    {
        try
        {
            _suppressHistory = true;
            var (parent, prop) = OrbitControlsViewModel.ResolvePropertyPath(CurrentPP, change.PropertyName);
            if (prop == null) return;
            prop.SetValue(parent, isUndo ? change.OldValue : change.NewValue);
            // Undo moves the item to the redo side and redo moves it back.
            if (isUndo)
                _history.AddRedoItem(change);
            else
                _history.AddUndoItem(change);
            // A restored Order puts the list back in that order.
            if (change.PropertyName == nameof(Composer.Order))
                BuildGroups();
        }
        finally
        {
            _suppressHistory = false;
            UndoCommand.NotifyCanExecuteChanged(); RedoCommand.NotifyCanExecuteChanged();
        }
    }
}
