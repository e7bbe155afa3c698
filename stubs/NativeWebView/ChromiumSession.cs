// Part of the stand-in for NativeWebView (Avalonia.Controls.WebView, served only for Avalonia 12):
// one headless Chromium process this program starts, and a DevTools protocol connection to its page.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.WebSockets;
using System.Text.Json;

namespace Avalonia.Controls;

internal sealed class ChromiumSession : IDisposable
{
    private readonly Process _process;
    private readonly string _profileDir;
    private readonly ClientWebSocket _socket = new();
    private readonly ConcurrentDictionary<int, TaskCompletionSource<JsonElement>> _pending = new();
    private readonly SemaphoreSlim _sendLock = new(1, 1);
    private readonly Action<string, JsonElement> _onEvent;
    private int _nextId, _disposed;

    private ChromiumSession(Process process, string profileDir, Action<string, JsonElement> onEvent)
    {
        (_process, _profileDir, _onEvent) = (process, profileDir, onEvent);
        AppDomain.CurrentDomain.ProcessExit += OnProcessExit;
    }

    public bool IsAlive => _disposed == 0 && _socket.State == WebSocketState.Open;

    /// <summary>The Chromium executable on PATH, or null when none is installed.</summary>
    public static string? FindBrowser() =>
        (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries)
            .SelectMany(dir => new[] { "chromium", "chromium-browser", "google-chrome" }.Select(n => Path.Combine(dir, n)))
            .FirstOrDefault(File.Exists);

    /// <summary>Starts the browser and connects to its page; null when that fails (nothing is left running).</summary>
    public static async Task<ChromiumSession?> StartAsync(string exe, Action<string, JsonElement> onEvent)
    {
        var profile = Directory.CreateTempSubdirectory("aldeza-chromium-").FullName;
        var psi = new ProcessStartInfo(exe) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var arg in new[] { "--headless", "--remote-debugging-port=0", "--remote-debugging-address=127.0.0.1",
                     "--no-sandbox", "--disable-gpu", "--enable-unsafe-swiftshader", "--disable-quic", "--no-first-run",
                     "--disable-background-networking", "--disable-component-update", "--disable-sync",
                     "--user-data-dir=" + profile, "about:blank" })
            psi.ArgumentList.Add(arg);
        Process process;
        try { process = Process.Start(psi)!; }
        catch { try { Directory.Delete(profile, true); } catch { } return null; }
        process.OutputDataReceived += static (_, _) => { };
        process.ErrorDataReceived += static (_, _) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();

        var session = new ChromiumSession(process, profile, onEvent);
        try
        {
            // With port 0 Chromium picks a free port and writes it to the profile's DevToolsActivePort.
            var portFile = Path.Combine(profile, "DevToolsActivePort");
            int port = 0;
            for (var i = 0; i < 300 && port == 0 && !process.HasExited; i++)
            {
                try { if (File.Exists(portFile)) int.TryParse(File.ReadLines(portFile).FirstOrDefault(), out port); } catch (IOException) { }
                if (port == 0) await Task.Delay(100);
            }
            if (port == 0) throw new TimeoutException("Chromium did not open its DevTools port.");

            using var http = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(10) };
            var root = $"http://127.0.0.1:{port}/json/";
            using var list = JsonDocument.Parse(await http.GetStringAsync(root + "list"));
            var url = list.RootElement.EnumerateArray()
                .Where(t => t.GetProperty("type").GetString() == "page")
                .Select(t => t.GetProperty("webSocketDebuggerUrl").GetString()).FirstOrDefault();
            if (url is null)
            {
                using var created = await http.PutAsync(root + "new?about:blank", null);
                using var page = JsonDocument.Parse(await created.Content.ReadAsStringAsync());
                url = page.RootElement.GetProperty("webSocketDebuggerUrl").GetString();
            }
            session._socket.Options.Proxy = null;
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            await session._socket.ConnectAsync(new Uri(url!), timeout.Token);
            _ = session.ReceiveLoopAsync();
            return session;
        }
        catch
        {
            session.Dispose();
            return null;
        }
    }

    /// <summary>Sends one protocol command and returns its result; throws on a protocol error or timeout.</summary>
    public async Task<JsonElement> SendAsync(string method, object? parameters = null, int timeoutSeconds = 60)
    {
        ObjectDisposedException.ThrowIf(_disposed != 0, this);
        var id = Interlocked.Increment(ref _nextId);
        var reply = new TaskCompletionSource<JsonElement>(TaskCreationOptions.RunContinuationsAsynchronously);
        _pending[id] = reply;
        try
        {
            var bytes = JsonSerializer.SerializeToUtf8Bytes(new { id, method, @params = parameters ?? new object() });
            await _sendLock.WaitAsync();
            try { await _socket.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None); }
            finally { _sendLock.Release(); }
            return await reply.Task.WaitAsync(TimeSpan.FromSeconds(timeoutSeconds));
        }
        finally { _pending.TryRemove(id, out _); }
    }

    private async Task ReceiveLoopAsync()
    {
        var buffer = new byte[64 * 1024];
        var message = new MemoryStream();
        try
        {
            while (_socket.State == WebSocketState.Open)
            {
                message.SetLength(0);
                WebSocketReceiveResult part;
                do
                {
                    part = await _socket.ReceiveAsync(buffer, CancellationToken.None);
                    if (part.MessageType == WebSocketMessageType.Close) return;
                    message.Write(buffer, 0, part.Count);
                } while (!part.EndOfMessage);

                using var doc = JsonDocument.Parse(message.GetBuffer().AsMemory(0, (int)message.Length));
                var root = doc.RootElement;
                if (root.TryGetProperty("id", out var id))
                {
                    if (!_pending.TryGetValue(id.GetInt32(), out var reply)) continue;
                    if (root.TryGetProperty("error", out var error))
                        reply.TrySetException(new InvalidOperationException(error.GetRawText()));
                    else
                        reply.TrySetResult(root.GetProperty("result").Clone());
                }
                else if (root.TryGetProperty("method", out var method))
                {
                    try { _onEvent(method.GetString()!, root.TryGetProperty("params", out var p) ? p.Clone() : default); }
                    catch { /* a failing handler must not end the connection */ }
                }
            }
        }
        catch { /* the connection broke: the browser is gone */ }
        finally { Dispose(); }
    }

    private void OnProcessExit(object? sender, EventArgs e) => Dispose();

    /// <summary>Ends the connection and the browser this session started (by its own process, with its children).</summary>
    public void Dispose()
    {
        if (Interlocked.Exchange(ref _disposed, 1) == 1) return;
        AppDomain.CurrentDomain.ProcessExit -= OnProcessExit;
        try { _socket.Abort(); _socket.Dispose(); } catch { }
        foreach (var reply in _pending.Values) reply.TrySetCanceled();
        try
        {
            if (!_process.HasExited) _process.Kill(entireProcessTree: true);
            _process.WaitForExit(3000);
        }
        catch { }
        _process.Dispose();
        try { Directory.Delete(_profileDir, true); } catch { }
    }
}
