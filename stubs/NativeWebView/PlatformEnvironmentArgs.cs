// Stand-in for the per-platform environment argument types of Avalonia.Controls.WebView (served
// only for Avalonia 12). All platforms run the same headless Chromium with a fresh temporary
// profile, so only ApplicationNameForUserAgent changes anything (it is appended to the user agent).
using Avalonia.Controls;

namespace Avalonia.Platform;

public class WindowsWebView2EnvironmentRequestedEventArgs : WebViewEnvironmentRequestedEventArgs
{
    public string? ProfileName { get; set; }
    public string? UserDataFolder { get; set; }
    public bool IsInPrivateModeEnabled { get; set; }
}

public class AppleWKWebViewEnvironmentRequestedEventArgs : WebViewEnvironmentRequestedEventArgs
{
    public bool NonPersistentDataStore { get; set; }
    public string? ApplicationNameForUserAgent { get; set; }
}

public class GtkWebViewEnvironmentRequestedEventArgs : WebViewEnvironmentRequestedEventArgs
{
    public bool EphemeralDataManager { get; set; }
    public string? ApplicationNameForUserAgent { get; set; }
}
