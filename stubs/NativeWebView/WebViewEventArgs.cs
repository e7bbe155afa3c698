// Stand-in for the event argument types of Avalonia.Controls.WebView (served only for Avalonia 12):
// the environment request raised before the browser starts, and a console message of the page
// (an addition of this stand-in, for the console forwarding to the Node log panel).
namespace Avalonia.Controls;

public class WebViewEnvironmentRequestedEventArgs : EventArgs
{
    // The headless Chromium always has its DevTools endpoint open; the flag is kept for callers.
    public bool EnableDevTools { get; set; }
}

/// <summary>One console call or uncaught exception of the page. Level is the console method
/// ("log", "info", "warning", "error", "debug", ...), or "error" for an uncaught exception.</summary>
public class WebViewConsoleMessageEventArgs(string level, string message) : EventArgs
{
    public string Level { get; } = level;
    public string Message { get; } = message;
}
