using Avalonia.Controls;

namespace AldeZa.Helpers;

/// <summary>Sends the page's console output to the Node log panel.</summary>
public class NativeWebViewConsoleHelper
{
    public NativeWebViewConsoleHelper(NativeWebView webView)
    {
        webView.ConsoleMessage += (_, e) => NodeService.Status.Log += $"[page {e.Level}] {e.Message}{Environment.NewLine}";
    }
}
