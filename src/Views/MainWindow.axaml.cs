/*
 * Code-behind for the main window. It hosts the web view that previews the project and connects
 * the view models from App.Services to it: some get callbacks that run script in the page and
 * return its text result, and others get reload or navigate handlers. It also fills the
 * recent-projects menus from settings, stores the window width on resize, and toggles or clears
 * the status log. When the window closes, it may ask to save the project, and once closed it stops
 * the Node.js processes.
 */
using Avalonia.Controls;
using System.Net.Http;
using Avalonia.Threading;
using Avalonia.Platform;
using AldeZa.Helpers;
using System;
using System.IO;
using System.Runtime.InteropServices;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using System.Linq;
using AldeZa.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using AldeZa.Services;

namespace AldeZa.Views
{
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Set to true once the save prompt has been handled, so that the Close call that follows
        /// passes straight through OnWindowClosing instead of prompting again.
        /// </summary>
        private bool _isClosingAllowed = false;
        /// <summary>
        /// Each read resolves AppState from the container again, and GetRequiredService throws if
        /// AppState is not registered.
        /// </summary>
        public static AppState AppState =>  App.Services.GetRequiredService<AppState>();

        public MainWindow()
        {
            // Must come first, because the steps below use named controls from the markup, such as
            // WebViewControl and RecentProjectsMenu.
            InitializeComponent();


            // Both recent-file menus are filled here from the settings as they are at
            // construction.
            PopulateRecentProjects();
            PopulateNativeMenuRecent();

            // Dev tools are enabled on every platform, and the platform-specific settings are
            // chosen by the runtime type of args. Windows gets a named, non-private profile whose
            // data folder is the system temp path, while macOS and GTK ask for a non-persistent or
            // ephemeral data store.
            WebViewControl.EnvironmentRequested += (sender, args) =>
            {
                args.EnableDevTools = true;
                if (args is WindowsWebView2EnvironmentRequestedEventArgs windowsArgs)
                {
                    windowsArgs.ProfileName = "AldeZaUser";
                    windowsArgs.UserDataFolder = System.IO.Path.GetTempPath();
                    windowsArgs.IsInPrivateModeEnabled = false;
                }
                else if (args is AppleWKWebViewEnvironmentRequestedEventArgs appleArgs)
                {
                    appleArgs.NonPersistentDataStore = true;
                    appleArgs.ApplicationNameForUserAgent = "AldeZa WebView";
                }
                else if (args is GtkWebViewEnvironmentRequestedEventArgs gtkArgs)
                {
                    gtkArgs.EphemeralDataManager = true;
                    gtkArgs.ApplicationNameForUserAgent = "AldeZa WebView";
                }

            };

            // Attaches console forwarding to the web view.
            new NativeWebViewConsoleHelper(WebViewControl);

            // Wire OnWindowClosing method to the Closing event
            this.Closing += OnWindowClosing;
            // Closed fires only after Closing has let the window go, and its handler stops the
            // Node.js servers.
            this.Closed += OnWindowClosed;
            this.Resized += OnWindowResized;

            // Only the main view model becomes the DataContext. The others are resolved only so
            // that callbacks and handlers can be attached to them, and the window keeps no field
            // for any of them.
            var mainVm = App.Services.GetRequiredService<MainWindowViewModel>();
            
            DataContext = mainVm;

            var modelMatVm = App.Services.GetRequiredService<ModelMaterialsViewModel>();

            var camPosVm = App.Services.GetRequiredService<CameraPointsViewModel>();
            
            var camSettingsVm = App.Services.GetRequiredService<CameraViewModel>();

            var allLightsVm = App.Services.GetRequiredService<LightsControlViewModel>();

            var projectSetupVM = App.Services.GetRequiredService<ProjectSetupViewModel>();

            var postprocVm = App.Services.GetRequiredService<PostProcessingViewModel>();

            var sceneSetupVm = App.Services.GetRequiredService<SceneSetupViewModel>();

            var lightsVm = App.Services.GetRequiredService<LightsViewModel>();

            var orbitVm = App.Services.GetRequiredService<OrbitControlsViewModel>();

            var htmlSetupVm = App.Services.GetRequiredService<HTMLSetupViewModel>();

            var prodVm = App.Services.GetRequiredService<ProductExportViewModel>();

            // The service is cast to BulkExportService below, so an IBulkExportService registered
            // with any other implementation makes that cast throw InvalidCastException.
            var exportSrv = App.Services.GetRequiredService<IBulkExportService>();


            // The model name goes into the script as a JSON string literal, so a quote or backslash
            // in it stays text. The export runs in the page against the local USD export server
            // port. A null script result becomes an empty string.
            modelMatVm.RequestUsdzModel = async (string modelName) =>
            {
                // The IIFE turns undefined or null into '' so that the host always receives a
                // string. It waits for the page's app (the preview may still be reloading) and for
                // the export's upload.
                string script = $@"
                (async function() {{
                    while (!window.app) await new Promise(r => setTimeout(r, 200));
                    var res = await app.exportObjAsUSD({System.Text.Json.JsonSerializer.Serialize(modelName)}, {UsdExportServer.Port});
                    return res !== undefined && res !== null ? String(res) : '';
                }})()";
    
                // The script's resolved string comes back here, and null becomes an empty string
                // on the next line.
                var usdzResult = await WebViewControl.InvokeScript(script);
                return usdzResult ?? string.Empty; 
            };

            // The bulk export's USDZ step shows each project's page and runs its export there, once
            // the page (its own address, so never the one before) has loaded.
            ((BulkExportService)exportSrv).RequestPageScript = async (Uri page, string script) =>
            {
                WebViewControl.Navigate(page);
                // The loop polls every 100 ms for at most 150 tries, which is about 15 seconds. It
                // stops early once the page reports complete and its href equals page.AbsoluteUri.
                // If that never happens, the export script still runs after the last try.
                for (int i = 0; i < 150 && await WebViewControl.InvokeScript("document.readyState === 'complete' && location.href") != page.AbsoluteUri; i++)
                    await Task.Delay(100);
                return await WebViewControl.InvokeScript(script) ?? string.Empty;
            };

            // Both camera view models read the same CamIOData element. Optional chaining yields
            // undefined when the element is absent, and that arrives here as null and is returned
            // as an empty string.
            camPosVm.RequestCamIOData = async () =>
            {
                string script = $@"document.getElementById('CamIOData')?.innerHTML";
                var camIOResult = await WebViewControl.InvokeScript(script);
                return camIOResult ?? string.Empty; 
            };

            camSettingsVm.RequestCamIOData = async () =>
            {
                string script = $@"document.getElementById('CamIOData')?.innerHTML";
                var camIOResult = await WebViewControl.InvokeScript(script);
                return camIOResult ?? string.Empty; 
            };

            // Light data comes from the AllIOData element's inner HTML, with a missing element
            // giving an empty string.
            allLightsVm.RequestLightData = async () =>
            {
                string script = $@"document.getElementById('AllIOData')?.innerHTML";
                var allLightsResult = await WebViewControl.InvokeScript(script);
                return allLightsResult ?? string.Empty; 
            };

            // Only these two requests navigate to the server address, which loads its start page
            // again; every other reload request below just refreshes the current page.
            mainVm.RequestReload += async () => {
               NavigateWebView();
            };
            projectSetupVM.RequestNavigate += async () => {
               NavigateWebView();
            };

            projectSetupVM.RequestReload += async () => {
               RefreshWebView();
            };
            modelMatVm.RequestReload += async () => {
               RefreshWebView();
            };
            sceneSetupVm.RequestReload += async () => {
               RefreshWebView();
            };
            camSettingsVm.RequestReload += async () => {
               RefreshWebView();
            };
            camPosVm.RequestReload += async () => {
               RefreshWebView();
            };
            lightsVm.RequestReload += async () => {
               RefreshWebView();
            };
            allLightsVm.RequestReload += async () => {
               RefreshWebView();
            };
            orbitVm.RequestReload += async () => {
               RefreshWebView();
            };
            postprocVm.RequestReload += async () => {
               RefreshWebView();
            };
            htmlSetupVm.RequestReload += async () => {
                RefreshWebView();
            };

            // The handler is registered on this window, so it is consulted for every tooltip
            // opening within it.
            ToolTip.AddToolTipOpeningHandler(this, OnToolTipOpening);
        }

        private void OnToolTipOpening(object? sender, CancelRoutedEventArgs e)
        {
            // The setting is read each time a tooltip opens, so toggling it takes effect without
            // restarting.
            if (!SettingsManager.Instance.Current.UserSettings.AreTooltipsEnabled)
                e.Cancel = true; // prevents tooltip from showing
        }

        /// <summary>
        /// With no project loaded, or after the prompt was handled, closing proceeds. A project
        /// that is saved and has a path is written again to that path and closes silently. Anything
        /// else cancels the close and asks: Cancel keeps the window open, No closes without saving,
        /// and Yes saves to FullPath/Name.3proj, for example Projects and Demo giving
        /// Projects/Demo.3proj.
        /// </summary>
        private async void OnWindowClosing(object sender, WindowClosingEventArgs e)
        {
            if(_isClosingAllowed || AppState?.ProjectInfo is null)
            {
                return;
            }

            if (AppState.ProjectInfo.IsSaved)
            {
                if (!string.IsNullOrEmpty(AppState.ProjectInfo.SavedProjectFilePath))
                {
                    ProjectPersistence.SaveProject(AppState, AppState.ProjectInfo.SavedProjectFilePath);
                    return;
                }
            }
            // An async void handler hands control back to the event at its first await, so Cancel
            // must be set before the dialog is awaited or the window would already close.
            e.Cancel = true;
            
            var result = await DialogHelper.ShowConfirmation("Do you want to save current project?", "Project not saved!",
            MsBox.Avalonia.Enums.ButtonEnum.YesNoCancel);

            switch (result)
            {
                case MsBox.Avalonia.Enums.ButtonResult.Cancel: return;
                case MsBox.Avalonia.Enums.ButtonResult.Yes: var currentProjectPath = Path.Combine(AppState.ProjectInfo.FullPath, AppState.ProjectInfo.Name) + ".3proj";

                    AppState.ProjectInfo.IsSaved = true;
                    AppState.ProjectInfo.SavedProjectFilePath = currentProjectPath;

                    ProjectPersistence.SaveProject(AppState, currentProjectPath);

                    SettingsManager.Instance.AddRecentFile(currentProjectPath);

                    await DialogHelper.ShowMessage("Project successfully saved to "+ currentProjectPath, "Project saved");

                    break;
            }

            // Reached for Yes and No only, and Close raises Closing again, which now returns at
            // once.
            _isClosingAllowed = true;

            Close();
        }

        private async void OnWindowClosed(object sender, EventArgs e)
        {
            // Awaiting in an async void handler means the window does not wait for the Node.js
            // processes to stop.
            await NodeServerManager.KillAllNodeJs();
        }

        private async void OnWindowResized(object? sender, WindowResizedEventArgs e)
        {
            var mainViewModel = App.Services.GetRequiredService<MainWindowViewModel>();

            // Only the width is stored, truncated to an int, so 1280.6 becomes 1280, and it is
            // saved on every resize event.
            SettingsManager.CurrentSettings.UserSettings.WindowWidth = (int)e.ClientSize.Width;
            mainViewModel.SaveWindowSize();
        }

        private async void OnStatusClicked(object sender, PointerPressedEventArgs e) 
        {
            var point = e.GetCurrentPoint(null);
            var properties = point.Properties;

            // The left button is checked first, so if both buttons are down the panel toggles and
            // no clear prompt appears.
            if (properties.IsLeftButtonPressed)
                NodeLogPanel.IsVisible = !NodeLogPanel.IsVisible;

            else if (properties.IsRightButtonPressed) 
            {
                var result = await DialogHelper.ShowConfirmation("Do you want to clear console log?", "Clear log file!",
                MsBox.Avalonia.Enums.ButtonEnum.YesNo);
                if (result == MsBox.Avalonia.Enums.ButtonResult.Yes)
                    NodeService.Status.Log = "";
            }
        }

        private void WireDynamicProjectState(object sender, EventArgs e)
        {
            var mainVm = App.Services.GetRequiredService<MainWindowViewModel>();
            // Each run adds one more NeedsUpdate subscription. Before the menu updates, the view
            // model re-checks whether Save As is available. A sender that is not a NativeMenu
            // wires nothing.
            if (sender is NativeMenu menu)
            {
                menu.NeedsUpdate += (_, _) => mainVm.CheckCansaveAs();
            }
        }

        private void WireDynamicViewState(object sender, EventArgs e)
        {
            var mainVm = App.Services.GetRequiredService<MainWindowViewModel>();
            if (sender is NativeMenu menu)
            {
                // Same pattern as above, but it refreshes the undo and redo entries before the
                // native menu updates.
                menu.NeedsUpdate += (_, _) => mainVm.NativeMenuUndoRedo();
            }
        }

        private void PopulateNativeMenuRecent()
        {
            var vm = App.Services.GetRequiredService<MainWindowViewModel>();

            if (OperatingSystem.IsMacOS()) 
            {
                // The recent-files item is taken as the third entry, index 2, of the first
                // top-level native menu's submenu, so the menu layout must keep that position. A
                // shorter menu or a non-NativeMenuItem there throws.
                var nativeRecentItem = (NativeMenuItem)((NativeMenuItem)NativeMenu.GetMenu(this)?.Items[0]).Menu?.Items[2];
                // Entries keep the order GetSortedRecentFiles returns and are appended to whatever
                // the item already holds.
                foreach (var filePath in SettingsManager.Instance.GetSortedRecentFiles())
                {
                    nativeRecentItem?.Menu?.Items.Add(
                        new NativeMenuItem
                        {
                            Header = Path.GetFileName(filePath),
                            Command = vm.OpenRecentFileCommand,
                            CommandParameter = filePath,
                            ToolTip = filePath // full path shown on hover
                        });
                }
            }
        }

        private void PopulateRecentProjects()
        {

            var vm = App.Services.GetRequiredService<MainWindowViewModel>();

            if (!OperatingSystem.IsMacOS())
            {
                // Cleared first so that repeat calls do not duplicate entries. Off macOS the full
                // path is the header, while on macOS the header is only the file name and the full
                // path appears as a tooltip.
                RecentProjectsMenu.Items.Clear();

                foreach (var filePath in SettingsManager.Instance.GetSortedRecentFiles())
                {
                    var menuItem = new MenuItem
                    {
                        Header = filePath,
                        Command = vm.OpenRecentFileCommand,
                        CommandParameter = filePath
                    };

                    RecentProjectsMenu.Items.Add(menuItem);
                }
            }
        }

        private void NavigateWebView()
        {
            // With no server address yet, nothing happens. A non-empty value that is not an
            // absolute URI makes new Uri throw UriFormatException.
            if (string.IsNullOrEmpty(MainWindowViewModel.ServerAddress))
                return;

            WebViewControl.Navigate(new Uri(MainWindowViewModel.ServerAddress));
        }

        private void RefreshWebView()
        {
            // Refresh reloads whatever page is currently shown rather than returning to the
            // server's start address.
            WebViewControl.Refresh();
        }

      
    }

}
