using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AldeZa.Models;

namespace AldeZa.ViewModels;

/// <summary>
/// Edits one camera view's tooltip; the camera point changes only on Save.
/// CloseRequested carries true when the text was saved.
/// </summary>
public partial class TooltipEditorViewModel : ViewModelBase
{
    private readonly CameraPoint cameraPoint;

    public event EventHandler<bool>? CloseRequested;

    public string Title { get; }
    [ObservableProperty] private string tooltipText;

    public TooltipEditorViewModel(CameraPoint cameraPoint)
    {
        this.cameraPoint = cameraPoint;
        Title = $"Tooltip for {cameraPoint.Name}";
        TooltipText = cameraPoint.Tooltip;
    }

    [RelayCommand]
    private void Save()
    {
        cameraPoint.Tooltip = TooltipText?.Trim() ?? string.Empty;
        CloseRequested?.Invoke(this, true);
    }

    [RelayCommand]
    private void Cancel() => CloseRequested?.Invoke(this, false);
}
