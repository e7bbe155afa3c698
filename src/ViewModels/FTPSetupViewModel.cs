/*
 * Backs the FTP setup screen by holding the editable FTP settings object, sharing that instance
 * with AppState, recording edits to it in an undo/redo history, uploading the project folder over
 * FTP and building an iframe snippet for the uploaded page. An edit first reaches
 * Current_PropertyChanging, which remembers the value before a burst of changes, and then
 * AddToHistoryWhenChanged, which restarts a 400 ms timer whose tick records one history entry.
 * Undo and redo write values back by reflection while _suppressHistory is set, so those writes are
 * not recorded again. UploadProject validates input, optionally minifies, calls
 * UploadProjectToFtp, which generates the iframe on success, and afterwards restores the original
 * files.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AldeZa.Helpers;
using AldeZa.Models;
using AldeZa.Services;
using FluentFTP.Client.BaseClient;
using FluentFTP;
using FluentFTP.Rules;
using Standard.Licensing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.Security;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace AldeZa.ViewModels
{
    public partial class FTPSetupViewModel : ViewModelBase, IUndoable
    {
        private readonly AppState _appState;
        private readonly IProjectCreator _projectCreator;
        private readonly IProgressService _progress;
        private readonly IHtmlCreator _htmlCreator;

        public AppState AppState => _appState;

        /// <summary>
        /// Holds PropertyChange entries, each naming a config property with its value before and
        /// after one debounced burst of edits.
        /// </summary>
        private readonly UndoRedoClass<PropertyChange> _history = new();
        [ObservableProperty]
        private MyFtpConfig _currentFtpConfig = new();
        /// <summary>
        /// Forwarded from the progress service; Progress_PropertyChanged re-raises its change so
        /// bindings on this view model update.
        /// </summary>
        public double ProgressValue => _progress.ProgressValue;

        public IRelayCommand UndoCommand { get; }
        public IRelayCommand RedoCommand { get; }

        /// <summary>
        /// Restarted on every change of the pending property; only the last restart fires its tick.
        /// </summary>
        private DispatcherTimer? _debounceTimer;
        /// <summary>
        /// True while a burst of changes to _pendingProperty is waiting to be recorded.
        /// </summary>
        private bool _isDragging = false;
        /// <summary>
        /// Value the pending property had before its burst began, used as the entry's old value.
        /// </summary>
        private object? _pendingOldValue = null;
        private string? _pendingProperty = null;
        /// <summary>
        /// Set only while ApplyPropertyChange writes a value, so both change handlers ignore that
        /// write.
        /// </summary>
        private bool _suppressHistory = false;
        [ObservableProperty]
        private bool isUploadVisible = true;
        [ObservableProperty]
        private bool isCancelVisible = false;
        /// <summary>
        /// Created anew by each UploadProjectToFtp call and cancelled through CancelUpload; it is
        /// null before the first upload.
        /// </summary>
        public CancellationTokenSource UploadCts;

        public FTPSetupViewModel(
            AppState appState,
            IProjectCreator projectCreator,
            IProgressService progress,
            IHtmlCreator htmlCreator)
        {
            _appState = appState;
            _projectCreator = projectCreator;
            _progress = progress;
            _htmlCreator = htmlCreator;

            // Fields are copied into a new object, so edits on this screen do not alter
            // SettingsManager's own config instance; IFrameHtml and IFrameCss start at the
            // defaults of MyFtpConfig.
            var loaded = SettingsManager.CurrentSettings.FtpConfig;
            if (loaded != null)
            {
                CurrentFtpConfig = new MyFtpConfig
                {
                    FtpHost = loaded.FtpHost,
                    FtpPort = loaded.FtpPort,
                    FtpUserName = loaded.FtpUserName,
                    FtpUserPassword = loaded.FtpUserPassword,
                    FtpRemoteFolder = loaded.FtpRemoteFolder
                };
            }
            // Every place that replaces CurrentFtpConfig keeps AppState on the same instance, so
            // both always see the same edits.
            _appState.CurrentFtpConfig = CurrentFtpConfig;
            _appState.ProjectLoaded += SyncFromAppState;

            // The canExecute checks are re-evaluated only when NotifyCanExecuteChanged is called,
            // which PushPropertyChange and ApplyPropertyChange do after each history change.
            UndoCommand = new RelayCommand(() => _history.Undo(), _history.CanUndo);
            RedoCommand = new RelayCommand(() => _history.Redo(), _history.CanRedo);

            _history.UndoHappened += OnUndo;
            _history.RedoHappened += OnRedo;

            AttachHandlers(CurrentFtpConfig);

            _progress.PropertyChanged += Progress_PropertyChanged;
        }
        /// <summary>
        /// Runs on ProjectLoaded: it adopts the project's config instance, or creates a blank one
        /// and stores it back when the project has none, then hooks the history handlers on
        /// whichever instance is now current.
        /// </summary>
        private void SyncFromAppState()
        {
            if (_appState.CurrentFtpConfig != null)
            {
                CurrentFtpConfig = _appState.CurrentFtpConfig;
            }
            else
            {
                CurrentFtpConfig = new MyFtpConfig();
                _appState.CurrentFtpConfig = CurrentFtpConfig;
            }
            AttachHandlers(CurrentFtpConfig);
        }
        /// <summary>
        /// Removing before adding leaves exactly one subscription per handler when an instance that
        /// is already hooked is attached again, as can happen when ProjectLoaded hands back the
        /// current instance.
        /// </summary>
        private void AttachHandlers(MyFtpConfig config)
        {
            config.PropertyChanging -= Current_PropertyChanging;
            config.PropertyChanging += Current_PropertyChanging;

            config.PropertyChanged -= CurrentFtpConfig_PropertyChanged;
            config.PropertyChanged += CurrentFtpConfig_PropertyChanged;
        }
        /// <summary>
        /// Every change goes to the history first; a new IFrameHtml is also copied into the product
        /// settings of the current Woo config.
        /// </summary>
        private void CurrentFtpConfig_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            AddToHistoryWhenChanged(sender, e);

            if (e.PropertyName == nameof(CurrentFtpConfig.IFrameHtml))
                _appState.CurrentWooConfig.Product.IFrameHtmlProduct = CurrentFtpConfig.IFrameHtml;
        }
        private void Progress_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IProgressService.ProgressValue))
            {
                OnPropertyChanged(nameof(ProgressValue));
            }
        }
        /// <summary>
        /// Second half of the debounce: for the pending property it restarts a 400 ms timer whose
        /// tick records one entry from the pre-burst value to the latest value. Example: typing
        /// "ab" into an empty host field gives two changes; the second restarts the timer, and 400
        /// ms after it a single entry "" to "ab" is recorded. The method contains no await, so it
        /// completes before the event returns.
        /// </summary>
        private async void AddToHistoryWhenChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (_suppressHistory)
                return;

            if (sender is not MyFtpConfig config || string.IsNullOrEmpty(e.PropertyName))
                return;

            var prop = config.GetType().GetProperty(e.PropertyName);
            if (prop == null)
                return;

            var newValue = prop.GetValue(config);

            // A property other than the pending one had its entry recorded already, when the
            // pending one began to change.
            if (e.PropertyName != _pendingProperty)
                return;

            // Back at the value before the burst: the burst ends, nothing is recorded.
            if (_pendingOldValue != null && Equals(_pendingOldValue, newValue))
            {
                _debounceTimer?.Stop();
                _isDragging = false;
                _pendingOldValue = null;
                _pendingProperty = null;
                return;
            }

            // Each event replaces the timer, so only the last change of a burst reaches a tick.
            _debounceTimer?.Stop();

            _debounceTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(400)
            };

            // The tick uses this event's name and new value, but reads _pendingOldValue at the
            // moment it fires; DispatcherTimer runs it on the UI thread.
            _debounceTimer.Tick += (_, __) =>
            {
                PushPropertyChange(e.PropertyName!, _pendingOldValue, newValue);

                _isDragging = false;
                _pendingOldValue = null;
                _pendingProperty = null;
                _debounceTimer.Stop();
            };

            _debounceTimer.Start();
        }
        /// <summary>
        /// First half of the debounce: it runs before a value changes and stores the value the
        /// property had when its burst began.
        /// </summary>
        private void Current_PropertyChanging(object? sender, PropertyChangingEventArgs e)
        {
            if (_suppressHistory)
                return;
            // Later changes of the pending property keep its first old value.
            if (_isDragging && e.PropertyName == _pendingProperty)
                return;
            if (sender is MyFtpConfig ftp)
            {

                var prop = ftp.GetType().GetProperty(e.PropertyName!);
                if (prop == null)
                    return;
                var currentValue = prop.GetValue(ftp);

                // A change of another property ends the pending burst: its entry is recorded first.
                if (_isDragging)
                {
                    _debounceTimer?.Stop();
                    // The pending timer has not fired yet, so the pending property's current value
                    // is read by reflection as that entry's new value.
                    PushPropertyChange(_pendingProperty!, _pendingOldValue, ftp.GetType().GetProperty(_pendingProperty!)!.GetValue(ftp));
                }

                // Opens a new burst for the property about to change.
                _pendingOldValue = currentValue;
                _pendingProperty = e.PropertyName;
                _isDragging = true;
            }
        }
        /// <summary>
        /// Entries with a null old or new value are dropped, so a change from or to null is never
        /// recorded; for example, a field going from null to "x" leaves the history unchanged.
        /// </summary>
        private void PushPropertyChange(string propertyName, object? oldValue, object? newValue)
        {
            if (string.IsNullOrEmpty(propertyName) || oldValue == null || newValue == null)
                return;

            var change = new PropertyChange(propertyName, oldValue, newValue);
            _history.AddItem(change);
            UndoCommand.NotifyCanExecuteChanged(); RedoCommand.NotifyCanExecuteChanged();
        }
        private void OnUndo(object? sender, UndoRedoEventArgs e)
        {
            if (e.CurrentItem is PropertyChange change)
                ApplyPropertyChange(change, isUndo: true);
        }

        private void OnRedo(object? sender, UndoRedoEventArgs e)
        {
            if (e.CurrentItem is PropertyChange change)
                ApplyPropertyChange(change, isUndo: false);
        }
        /// <summary>
        /// Writes the stored value back by reflection onto whichever config is current now, even if
        /// the entry was recorded on an earlier instance later replaced by loading, removing or
        /// ProjectLoaded. The finally block clears _suppressHistory and refreshes both commands on
        /// every exit, including the early return for an unknown property name.
        /// </summary>
        private void ApplyPropertyChange(PropertyChange change, bool isUndo)
        {
            try
            {
                _suppressHistory = true;

                var prop = CurrentFtpConfig.GetType().GetProperty(change.PropertyName);
                if (prop == null)
                    return;

                var value = isUndo ? change.OldValue : change.NewValue;
                prop.SetValue(CurrentFtpConfig, value);
                 
                if (isUndo)
                    _history.AddRedoItem(change);
                else
                    _history.AddUndoItem(change);
            }
            finally
            {
                _suppressHistory = false;
                UndoCommand.NotifyCanExecuteChanged(); RedoCommand.NotifyCanExecuteChanged();
            }
        }
        [RelayCommand]
        public async Task UploadProject()
        {

            // Busy state and button visibility are set before any check; the finally block resets
            // them on every exit, including the early returns after a validation message.
            _appState.IsBusy = true;         
            IsUploadVisible = false;
            IsCancelVisible = true;
            try
            {
                if (string.IsNullOrEmpty(_appState.ProjectInfo?.FullPath))
                {
                    await DialogHelper.ShowMessage("Please create project first.", "Project not created");
                    return;
                }

                // The port is not among the checked fields.
                if (string.IsNullOrEmpty(CurrentFtpConfig.FtpHost) ||
                    string.IsNullOrEmpty(CurrentFtpConfig.FtpUserName) ||
                    string.IsNullOrEmpty(CurrentFtpConfig.FtpUserPassword) ||
                    string.IsNullOrEmpty(CurrentFtpConfig.FtpRemoteFolder))
                {
                    await DialogHelper.ShowMessage("Please fill in all required fields to establish the connection.\n" +
                        "If you're unsure about the port number, you may leave it at its default value.", "Connection empty");
                    return;
                }


                // With AR enabled, a .usdz file is expected in the project subfolder
                // FoldersToCopy[1], named like the model file after invalid path characters are
                // cleaned. Example: model "Chair.glb" expects "Chair.usdz". A missing file only
                // shows a warning, and the upload still continues.
                if (_appState.CurrentSceneConfig.ArVr.EnableAR)
                {
                    var itemInputPath = _projectCreator.CleanInvalidPathChars(Path.GetFileName(_appState.CurrentModelState.Path)!);

                    var usdzFileMissing = !File.Exists(Path.Combine(_appState.ProjectInfo.FullPath, ProjectCreator.FoldersToCopy[1], Path.ChangeExtension(itemInputPath, "usdz")));
                    if (usdzFileMissing)
                        await DialogHelper.ShowMessage("Usdz 3D model file not found. If you want to enable iOS compatibility please generate usdz file and upload to assets/model folder.", "File Not Found");
                }

                if (SettingsManager.CurrentSettings.UserSettings.MinifyCodeOnFtpExport)
                {
                    NotificationService.Status.Message = " | Running code minification.";
                    await _htmlCreator.RunCodeMinification();
                }

                // UploadProjectToFtp reports connection, transfer and cancellation failures in its
                // own dialog and returns "NotOk" instead of throwing, so the file restoration
                // below still runs after such a failure.
                if (await UploadProjectToFtp()=="Ok")
                {
                    StatusService.Status.Message = "All Done ... Ready ";
                    NotificationService.Status.Message = " | All files uploaded.";
                }
                else
                {
                    StatusService.Status.Message = "Ready";
                }

                if (SettingsManager.CurrentSettings.UserSettings.MinifyCodeOnFtpExport)
                {
                    NotificationService.Status.Message = " | Restoring project files.";
                    await _htmlCreator.RestoreOriginalFiles();
                }
            }
            catch (Exception ex)
            {
                await DialogHelper.ShowMessage($"{ex.Message}", "Error during upload");
            }
            finally
            {
                // These status messages overwrite the ones set above, so the status always ends as
                // "All Done ... Ready " and the notification ends empty.
                IsUploadVisible = true;
                IsCancelVisible = false;
                _appState.IsBusy = false;
                StatusService.Status.Message = "All Done ... Ready ";
                NotificationService.Status.Message = "";
            }
        }

        /// <summary>
        /// Connects and uploads the project folder, and only when neither step raised an exception
        /// generates the iframe snippet. It returns "Ok" or "NotOk", which UploadProject compares
        /// against, and manages button visibility itself.
        /// </summary>
        public async Task<string> UploadProjectToFtp()
        {
            IsUploadVisible = false;
            IsCancelVisible = true;
            var ftpHost = CurrentFtpConfig.FtpHost;
            var ftpPort = CurrentFtpConfig.FtpPort;
            var ftpUser = CurrentFtpConfig.FtpUserName;
            var ftpPass = CurrentFtpConfig.FtpUserPassword;
            // A leading slash makes the folder absolute on the server: "public_html/demo" becomes
            // "/public_html/demo".
            var remoteFolder = "/" + CurrentFtpConfig.FtpRemoteFolder;

            // The token goes to both Connect and UploadDirectory, so CancelUpload can stop either
            // step.
            UploadCts = new CancellationTokenSource();
            var token = UploadCts.Token;

            try
            {
                StatusService.Status.Message = "Starting Upload ... Connecting ... Please Wait ";

                using (var ftp = new AsyncFtpClient(ftpHost, ftpUser, ftpPass, ftpPort))
                {
                    ftp.Config.EncryptionMode = FtpEncryptionMode.Auto;
                    try
                    {
                        // If the SSL session length cannot be discovered, the exception is
                        // swallowed and the client keeps its configured value.
                        var sslSessionLength = await ftp.DiscoverSslSessionLength("PWD");
                        ftp.Config.SslSessionLength = sslSessionLength;
                    }
                    catch { }

                    // Subscribed before Connect so this handler decides on the server certificate
                    // while the connection is set up.
                    ftp.ValidateCertificate += OnValidateCertificate;

                    await ftp.Connect(token);
                    // Progress<T> posts reports to the SynchronizationContext captured here, so
                    // these updates run on the UI context when the upload starts from a command.
                    // The first report clears the busy flag; a report at 100% or more only sets
                    // the status and skips the progress bar, which is reset to 0 after the
                    // transfer.
                    var progress = new Progress<FtpProgress>(p =>
                    {
                        _appState.IsBusy = false;
                        if (p.Progress >= 100)
                        {
                            StatusService.Status.Message = " | All Done ... Ready ";
                            return;
                        }

                        StatusService.Status.Message = "Working ... ";

                        _progress.Report(p.Progress);

                        NotificationService.Status.Message = " | Uploading ... " +
                                                             (p.RemotePath ?? string.Empty) +
                                                             " | " + Math.Round(p.Progress).ToString() + "% done";
                    });

                    // With a first argument of false, each rule excludes the named folders, so
                    // folders named _tempAssets and _tempBackup are not uploaded.
                    var rulesToIgnore = new List<FtpRule>
                {
                    new FtpFolderNameRule(false, new List<string> { "_tempAssets" }),
                    new FtpFolderNameRule(false, new List<string> { "_tempBackup" })
                };

                    // Update mode uploads new and changed files and leaves files that exist only
                    // on the server; remote files with the same path are overwritten.
                    await ftp.UploadDirectory(_projectCreator.CurrentProject.FullPath!,
                        remoteFolder,
                        FtpFolderSyncMode.Update,
                        FtpRemoteExists.Overwrite,
                        FtpVerify.Delete,
                        rulesToIgnore,
                        progress,
                        token);

                    _progress.Report(0);

                    StatusService.Status.Message = " All Done ... Ready    ";
                    NotificationService.Status.Message = "";

                    await ftp.Disconnect();
                }
            }
            catch (OperationCanceledException)
            {
                // This catch must come before the general one: a cancelled token surfaces as
                // OperationCanceledException, which would otherwise be reported as a connection
                // error.
                await DialogHelper.ShowMessage("Upload canceled by user.", "Canceled");
                return "NotOk";
            }
            catch (Exception exceptionFtpServer)
            {
                await DialogHelper.ShowMessage($"{exceptionFtpServer.Message}" + Environment.NewLine +
                    "Please check connection parameters.", "Error connecting to FTP Server");
                return "NotOk";
            }
            finally
            {
                // Also runs on the cancel and error returns above, so the progress bar and buttons
                // are reset in every case.
                _progress.Report(0);
                IsUploadVisible = true;
                IsCancelVisible = false;
            }

            // Reached only when connecting and uploading finished without an exception.
            await GenerateIframe();

            return "Ok";
        }
        [RelayCommand]
        private void CancelUpload()
        {
            // Before the first upload UploadCts is null, and this does nothing; a second click on
            // a source that is already cancelled is also ignored.
            if (UploadCts != null && !UploadCts.IsCancellationRequested)
                UploadCts.Cancel();
        }

        /// <summary>
        /// The AcceptAllFtpCertificates setting accepts any certificate; otherwise only a
        /// certificate with no SSL policy errors passes. The handler is synchronous, so the
        /// rejection dialog is started without being awaited.
        /// </summary>
        public static void OnValidateCertificate(BaseFtpClient control, FtpSslValidationEventArgs e)
        {
            if (SettingsManager.CurrentSettings.UserSettings.AcceptAllFtpCertificates == true)
            {
                e.Accept = true;
                return;
            }

            if (e.PolicyErrors == SslPolicyErrors.None)
            {
                e.Accept = true;
                return;
            }

            e.Accept = false;
            _ = DialogHelper.ShowMessage("FTP certificate validation failed: " + e.PolicyErrors.ToString(), "SSL Validation");
        }
        [RelayCommand]
        private async Task SaveFtpInfo()
        {
            // Requires the same four fields as an upload before storing the current config through
            // SettingsManager.
            if (string.IsNullOrEmpty(CurrentFtpConfig.FtpHost) ||
                string.IsNullOrEmpty(CurrentFtpConfig.FtpUserName) ||
                string.IsNullOrEmpty(CurrentFtpConfig.FtpUserPassword) ||
                string.IsNullOrEmpty(CurrentFtpConfig.FtpRemoteFolder))
            {
                await DialogHelper.ShowMessage("Please fill in all credentials before saving a profile.", "Missing Data");
                return;
            }

            SettingsManager.Instance.SaveFtpConfig(CurrentFtpConfig);
            await DialogHelper.ShowMessage("All FTP credentials are saved.", "Data saved");
        }

        [RelayCommand]
        private async Task RemoveFtpInfo()
        {
            SettingsManager.Instance.RemoveFtpConfig();

            // A blank config replaces the current one and, like every replacement, is shared with
            // AppState and hooked for history.
            CurrentFtpConfig = new MyFtpConfig();
            _appState.CurrentFtpConfig = CurrentFtpConfig;
            AttachHandlers(CurrentFtpConfig);
            await DialogHelper.ShowMessage("All FTP credentials are removed.", "Data removed");
        }

        [RelayCommand]
        private async Task LoadFtpInfo()
        {
            var loaded = SettingsManager.CurrentSettings.FtpConfig;
            // Only the five connection fields are copied into a new instance, so the iframe fields
            // return to the defaults of MyFtpConfig.
            CurrentFtpConfig = new MyFtpConfig
            {
                FtpHost = loaded.FtpHost,
                FtpPort = loaded.FtpPort,
                FtpUserName = loaded.FtpUserName,
                FtpUserPassword = loaded.FtpUserPassword,
                FtpRemoteFolder = loaded.FtpRemoteFolder
            };
            _appState.CurrentFtpConfig = CurrentFtpConfig;
            AttachHandlers(CurrentFtpConfig);
            await DialogHelper.ShowMessage("All FTP credentials are loaded to current profile.", "Data loaded");
        }
        [RelayCommand]
        private async Task CopyIframeAndCss()
        {
            // The HTML and CSS snippets are joined by a newline; when the window has no clipboard,
            // nothing is copied.
            var topLevel = TopLevel.GetTopLevel(App.TopLevelWindow);
            if (topLevel?.Clipboard != null)
            {
                string text = CurrentFtpConfig.IFrameHtml + "\n" + CurrentFtpConfig.IFrameCss;
                await topLevel.Clipboard.SetTextAsync(text);
            }
        }
        private async Task GenerateIframe()
        {
            if (string.IsNullOrEmpty(_appState.ProjectInfo.FullPath))
            {
                await DialogHelper.ShowMessage("Please create project first.", "Project not created!");
                return;
            }

            if (!string.IsNullOrEmpty(CurrentFtpConfig.FtpHost) && !string.IsNullOrEmpty(CurrentFtpConfig.FtpRemoteFolder))
            {
                // The scheme and an "ftp." subdomain in front are dropped; the rest of the host stays.
                var webHost = CurrentFtpConfig.FtpHost.ToLowerInvariant()
                    .Replace("ftp://", "");
                if (webHost.StartsWith("ftp."))
                    webHost = webHost["ftp.".Length..];
                var webFolder = CurrentFtpConfig.FtpRemoteFolder.Replace("public_html/", "");

                // Snippet lines end in CRLF, and the project name becomes the iframe title.
                var htmlCode = "" +
                    $"<div class=\"iframeContainer\">\r\n" +
                    $"  <iframe class=\"responsive-iframe\" src=\"https://{webHost}/{webFolder}\" \r\n" +
                    $"          title=\"{_appState.ProjectInfo.Name}\" \r\n" +
                    $"          allow=\"fullscreen; xr-spatial-tracking; touches\" \r\n" +
                    $"          allowvr=\"yes\"></iframe>\r\n" +
                    $"</div>";

                var cssCode = "<style>\r\n" +
                    ".iframeContainer {\r\n" +
                    "  position: relative;\r\n" +
                    "  overflow: hidden;\r\n" +
                    "  width: 100%;\r\n" +
                    "  padding-top: 56.25%; /* 16:9 Aspect Ratio */\r\n" +
                    "}\r\n" +
                    "/* Style the iframe to fit in the container div with full height and width */\r\n" +
                    ".responsive-iframe {\r\n" +
                    "  border: none;\r\n" +
                    "  position: absolute;\r\n" +
                    "  top: 0;\r\n" +
                    "  left: 0;\r\n" +
                    "  bottom: 0;\r\n" +
                    "  right: 0;\r\n" +
                    "  width: 100%;\r\n" +
                    "  height: 100%;\r\n" +
                    "}\r\n" +
                    "</style>";

                // The HTML is kept on the config for CopyIframeAndCss and also stored in the
                // current Woo config's product settings, and AppState is set to this same
                // instance.
                CurrentFtpConfig.IFrameHtml = htmlCode;
                CurrentFtpConfig.IFrameCss = cssCode;

                _appState.CurrentWooConfig.Product.IFrameHtmlProduct = htmlCode;
                _appState.CurrentFtpConfig = CurrentFtpConfig;
            }
        }
    }
}
