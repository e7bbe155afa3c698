/*
 * Runs a local HTTP listener on a loopback port that receives USDZ uploads and JSON status
 * messages. StartAsync picks a free port when it first creates the listener, then accepts contexts
 * in a loop and hands each one to HandleRequestAsync without awaiting it. The handler routes by
 * header. With all three X-Model headers it writes the file under the bulk export folder, and with
 * only the name it writes into the current project. Anything else is read as a JSON status report
 * for the status callback. Every handled request ends by closing the response and starting a
 * two-second timer that runs the cleanup callback. Instance keeps one shared server and refreshes
 * its folder and callbacks on each call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia.Threading;
using AldeZa.Models;

namespace AldeZa.Services
{
  public class UsdExportServer : IDisposable
  {
    /// <summary>
    /// Starts at 54321, but StartAsync replaces it with an OS-assigned port whenever it builds a
    /// new listener. It is static so callers can read the port in use.
    /// </summary>
    public static int Port { get; private set; } = 54321;
    private HttpListener? _listener;
    private bool _isRunning;
    private string _bulkExportFolder;
    private Action<string> _statusUpdate;
    private Action _cleanupAction;
    private readonly AppState _appState;
    private readonly IProjectCreator _projectCreator;
    private static UsdExportServer? _instance;

    /// <summary>
    /// Raised only after a single-file write, and it carries the output path.
    /// </summary>
    public event Action<string>? FileSaved;

    public static UsdExportServer Instance(AppState appState, IProjectCreator projectCreator, string bulkExportFolder, Action<string> statusUpdate, Action cleanupAction)
    {
      // Only the first call decides the AppState and project creator. Later calls keep those and
      // replace just the folder and callbacks.
      _instance ??= new UsdExportServer(appState, projectCreator, bulkExportFolder, statusUpdate, cleanupAction);
      _instance.UpdateConfig(bulkExportFolder, statusUpdate, cleanupAction);
      return _instance;
    }

    public UsdExportServer(AppState appState, IProjectCreator projectCreator, string bulkExportFolder, Action<string> statusUpdate, Action cleanupAction)
    {
      _projectCreator = projectCreator;
      _appState = appState;
      _bulkExportFolder = bulkExportFolder;
      _statusUpdate = statusUpdate;
      _cleanupAction = cleanupAction;
    }

    public void UpdateConfig(string bulkExportFolder, Action<string> statusUpdate, Action cleanupAction)
    {
      _bulkExportFolder = bulkExportFolder;
      _statusUpdate = statusUpdate;
      _cleanupAction = cleanupAction;
    }
    public async Task StartAsync()
    {
      // A repeated call while the accept loop is running returns at once, so only one loop exists.
      if (_isRunning)
        return;

      // The listener is built only here. Stop clears it, so the next start picks a fresh port.
      if (_listener == null)
      {
        Port = GetFreePort();
        _listener = new HttpListener();
        _listener.Prefixes.Add($"http://localhost:{Port}/upload/");
      }

      if (!_listener.IsListening)
        _listener.Start();
      _isRunning = true;

      while (_listener.IsListening)
      {
        var context = await _listener.GetContextAsync();
        // The handler task is discarded so that requests are processed concurrently. The handler
        // catches its own exceptions and answers 500.
        _ = HandleRequestAsync(context);
      }

      _isRunning = false;
    }
    
    public static int GetFreePort()
    {
      // Binding to port 0 makes the OS choose a free loopback port. It is released again before
      // HttpListener claims it.
      var listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      int port = ((IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();
      return port;
    }

    private async Task HandleRequestAsync(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        HttpListenerResponse response = context.Response;

        try
        {
            // Browser preflight requests get the CORS headers and a 204 with no body.
            if (request.HttpMethod == "OPTIONS")
            {
                SendCorsHeaders(response);
                response.StatusCode = 204;
                response.Close();
                return;
            }

            SendCorsHeaders(response);

            // Store all headers in a Dictionary for easy lookup
            var headers = new Dictionary<string, string?>
            {
                ["X-Model-Name"] = request.Headers["X-Model-Name"],
                ["X-Model-Path"] = request.Headers["X-Model-Path"],
                ["X-Model-Ext"] = request.Headers["X-Model-Ext"]
            };

            // Example: name "body", path "cars/sedan/body.fbx" and ext "fbx" go to the bulk
            // writer. A request with only a name goes to the single writer.
            if (!string.IsNullOrEmpty(headers["X-Model-Name"]) &&
                !string.IsNullOrEmpty(headers["X-Model-Path"]) &&
                !string.IsNullOrEmpty(headers["X-Model-Ext"]))
            {
                await WriteBulkUsdFileToDisk(context);
            }
            else if (!string.IsNullOrEmpty(headers["X-Model-Name"]))
            {
                await WriteSingleUsdFileToDisk(context);
            }
            else
            {
                using StreamReader reader = new(request.InputStream);
                string json = await reader.ReadToEndAsync();
                // An empty body cannot hold a status message, so it is rejected with 400.
                if (string.IsNullOrEmpty(json))
                {
                    response.StatusCode = 400;
                    return;
                }

                Dictionary<string, object>? jsonOject = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, object>?>(json);
                if (jsonOject == null || !jsonOject.TryGetValue("type", out object? typeAsObj))
                {
                    response.StatusCode = 400;
                    return;
                }

                // Lower-casing lets "Done" and "DONE" match as well.
                string? type = typeAsObj?.ToString()?.ToLowerInvariant();

                if (type == "error")
                {
                    // A missing key yields "unknown", but a key present with a JSON null yields
                    // null.
                    string? name = jsonOject.TryGetValue("name", out object? nameAsObj) ? nameAsObj?.ToString() : "unknown";
                    string? message = jsonOject.TryGetValue("message", out object? msgAsObj) ? msgAsObj?.ToString() : "unspecified error";
                    _statusUpdate($" | USDZ export failed for '{name}': {message}");
                }
                else if (type == "done")
                {
                    _statusUpdate($" | All Done ... Writing files to disc.");
                    SendCorsHeaders(response);
                }
                else if (type == "saved")
                {
                    _statusUpdate($" | USDZ file saved successfully.");
                }
                // Unrecognised types still receive 200.
                response.StatusCode = 200;
            }
        }
        catch
        {
            response.StatusCode = 500;
        }
        finally
        {
            response.Close();
            // The finally block also runs after the early returns, so each request schedules its
            // own cleanup timer.
            ScheduleCleanup();
        }
    }

    public async Task WriteSingleUsdFileToDisk(HttpListenerContext context)
    {
      HttpListenerRequest request = context.Request;
      HttpListenerResponse response = context.Response;
      // The name comes from the currently loaded model, not from the request header. A model path
      // ending in Chair.fbx gives Chair.usdz if cleaning leaves the name unchanged.
      string baseFileName = _projectCreator.CleanInvalidPathChars(Path.GetFileNameWithoutExtension(_appState.CurrentModelState.Path));
      // Requires CurrentProject to be set. The file goes into the second folder listed in
      // ProjectCreator.FoldersToCopy.
      string outputPath = Path.Combine(
        _projectCreator.CurrentProject!.FullPath,
        ProjectCreator.FoldersToCopy[1],
        $"{baseFileName}.usdz"
      );

      // File.Create overwrites any existing file with the same name.
      await using (FileStream fs = File.Create(outputPath))
      {
        await request.InputStream.CopyToAsync(fs);
      }

      SendCorsHeaders(response);
      response.StatusCode = 200;
      _statusUpdate($" | Single USDZ file saved: {outputPath}");
      FileSaved?.Invoke(outputPath);
      response.Close();
    }

    public async Task WriteBulkUsdFileToDisk(HttpListenerContext context)
    {
      HttpListenerRequest request = context.Request;
      HttpListenerResponse response = context.Response;      
      
      // GetFileName drops any directory part that was sent in the name header.
      string modelName = Path.GetFileName(request.Headers["X-Model-Name"] ?? string.Empty);
      string modelPath = request.Headers["X-Model-Path"] ?? string.Empty;
      // For "cars/sedan/body.fbx" the last segment is dropped, leaving cars and sedan combined. A
      // path with no slash gives an empty relative path, so the file lands directly in the bulk
      // folder.
      var relPath = Path.Combine([.. modelPath.Split('/')[..^1]]);
      string fullPath = Path.GetFullPath(Path.Combine(_bulkExportFolder, relPath, modelName + ".usdz"));
      // The file is written beside its model in the bulk folder, never outside it.
      if (!fullPath.StartsWith(Path.GetFullPath(_bulkExportFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
      {
        // The separator is appended so that a sibling folder such as exports2 cannot pass as a
        // prefix of exports. The comparison is case-sensitive.
        response.StatusCode = 400;
        return;
      }

      // Creates the mirrored subfolders before the file is written.
      Directory.CreateDirectory(Path.GetDirectoryName(fullPath)!);

      await using (FileStream fs = File.Create(fullPath))
      {
        await request.InputStream.CopyToAsync(fs);
      }

      SendCorsHeaders(response);
      response.StatusCode = 200;
      _statusUpdate($" | USDZ file saved: {modelName}");
      response.Close();
    }

    private void ScheduleCleanup()
    {
      Avalonia.Threading.DispatcherTimer timer = new() { Interval = TimeSpan.FromSeconds(2) };
      timer.Tick += (_, _) =>
      {
        // Stopping in the first tick makes each timer fire only once.
        timer.Stop();
        _cleanupAction();
        _statusUpdate($" | All Done ... Ready");
      };
      timer.Start();
    }

    private static void SendCorsHeaders(HttpListenerResponse response)
    {
      response.AddHeader("Access-Control-Allow-Origin", "*");
      // These allowed headers include the three custom ones the router reads, so pages from any
      // origin can send them.
      response.AddHeader("Access-Control-Allow-Headers", "Content-Type, X-Model-Name, X-Model-Path, X-Model-Ext");
      response.AddHeader("Access-Control-Allow-Methods", "POST, OPTIONS");
    }

    public void Stop()
    {
      if (_listener != null)
      {
        try
        {
          // Disposal errors from an already closed listener are ignored, so calling Stop twice is
          // harmless.
          _listener.Stop();
          _listener.Close();
        }
        catch (ObjectDisposedException) { }

        // Clearing the field makes the next StartAsync build a new listener on a new port.
        _listener = null;
        _isRunning = false;
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        Stop();
      }
    }
  }
}
