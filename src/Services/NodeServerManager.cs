using System.Diagnostics;
using System.IO;
using System.Net.Http;
using AldeZa.Helpers;

namespace AldeZa.Services;

/// <summary>
/// The Node.js preview server (Assets/Server/server.js) serving a project folder on
/// http://localhost:3000. Only the processes started here are ever ended.
/// </summary>
public static class NodeServerManager
{
    /// <summary>
    /// Guarded by a lock, because starting and ending can happen on different threads.
    /// </summary>
    private static readonly List<Process> Started = [];

    /// <summary>
    /// Blocks process exit until the started servers have ended.
    /// </summary>
    static NodeServerManager() => AppDomain.CurrentDomain.ProcessExit += (_, _) => KillAllNodeJs().Wait();

    public static Task StartNodeServerAsync(string projectFolder)
    {
        // The script comes from the application folder, and the project folder is passed as an
        // argument.
        var script = Path.Combine(AppContext.BaseDirectory, "Assets", "Server", "server.js");
        // "node" must be on PATH. Redirecting output requires UseShellExecute false.
        var info = new ProcessStartInfo("node")
        {
            WorkingDirectory = projectFolder,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false
        };
        info.ArgumentList.Add(script);
        info.ArgumentList.Add(projectFolder);
        // WaitForServerAsync callers and ServerAddress assume this port.
        info.ArgumentList.Add("3000");

        var process = new Process { StartInfo = info };
        // A null Data marks the end of the stream.
        process.OutputDataReceived += (_, e) => { if (e.Data != null) NodeService.Status.Log += e.Data + Environment.NewLine; };
        process.ErrorDataReceived += (_, e) => { if (e.Data != null) NodeService.Status.Log += e.Data + Environment.NewLine; };
        process.Start();
        // Both streams are drained, so a full pipe cannot stall the server.
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        lock (Started) Started.Add(process);
        // Completes once the process has started, not once it listens. Callers poll with
        // WaitForServerAsync.
        return Task.CompletedTask;
    }

    public static async Task KillAllNodeJs()
    {
        Process[] processes;
        lock (Started)
        {
            // The list is copied and cleared under the lock, then the processes are killed outside
            // it, since C# forbids await inside a lock.
            processes = [.. Started];
            Started.Clear();
        }
        foreach (var process in processes)
        {
            try
            {
                if (!process.HasExited)
                {
                    // Ends the whole process tree, not just node.
                    process.Kill(true);
                    await process.WaitForExitAsync();
                }
            }
            catch (InvalidOperationException) { }
            // Disposed whether or not it needed ending.
            process.Dispose();
        }
    }
}

public class NodeJsChecker
{
    /// <summary>
    /// False when node cannot be started, when Start gives null, or on a non-zero exit code. The
    /// output is never read; only the exit code counts.
    /// </summary>
    public static async Task<bool> NodeInstalledAsync()
    {
        try
        {
            using var process = Process.Start(new ProcessStartInfo("node", "--version") { RedirectStandardOutput = true, UseShellExecute = false });
            if (process == null) return false;
            await process.WaitForExitAsync();
            return process.ExitCode == 0;
        }
        catch (System.ComponentModel.Win32Exception)
        {
            return false;
        }
    }
}

/// <summary>The address the preview shows.</summary>
public static class WebViewProvider
{
    public static string ServerAddress { get; private set; } = "http://localhost:3000/";

    public static void SetServerAddress(string address) => ServerAddress = address;

    /// <summary>Asks the address until it answers with success, up to attempts times.</summary>
    public static async Task<bool> WaitForServerAsync(string url, int attempts, int delayMs)
    {
        for (int i = 0; i < attempts; i++)
        {
            try
            {
                using var response = await HttpClientProvider.Instance.GetAsync(url);
                if (response.IsSuccessStatusCode) return true;
            }
            catch (HttpRequestException) { }
            await Task.Delay(delayMs);
        }
        return false;
    }
}
