using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AldeZa.Helpers;

/// <summary>
/// A status text the main window's status bar or Node log panel binds to. Set from any thread:
/// the change notification is raised on the UI thread.
/// </summary>
public class StatusText : ObservableObject
{
    private string _message = string.Empty;
    private string _log = string.Empty;

    public string Message
    {
        get => _message;
        set { _message = value; Notify(nameof(Message)); }
    }

    public string Log
    {
        get => _log;
        set { _log = value; Notify(nameof(Log)); }
    }

    private void Notify(string name)
    {
        if (Dispatcher.UIThread.CheckAccess())
            OnPropertyChanged(name);
        else
            Dispatcher.UIThread.Post(() => OnPropertyChanged(name));
    }
}

/// <summary>Short notices of what the program just did.</summary>
public static class NotificationService
{
    public static StatusText Status { get; } = new();
}

/// <summary>The project's state (name and path).</summary>
public static class StatusService
{
    public static StatusText Status { get; } = new();
}

/// <summary>Output of the Node preview server and the page's console.</summary>
public static class NodeService
{
    public static StatusText Status { get; } = new();
}
