using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AldeZa.Services;

/// <summary>
/// One progress value (0-100) shared by the upload and export views. Report may come from a
/// worker thread; the change is raised on the UI thread, where the views listen.
/// </summary>
public class ProgressService : ObservableObject, IProgressService
{
    private double _progressValue;

    public double ProgressValue
    {
        get => _progressValue;
        private set => SetProperty(ref _progressValue, value);
    }

    public void Report(double value)
    {
        value = Math.Clamp(value, 0, 100);
        if (Dispatcher.UIThread.CheckAccess())
            ProgressValue = value;
        else
            Dispatcher.UIThread.Post(() => ProgressValue = value);
    }
}
