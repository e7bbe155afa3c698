using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using AldeZa.Helpers;
using AldeZa.Services;
using AldeZa.ViewModels;
using AldeZa.Views;
using static AldeZa.Tests.TestSupport;

namespace AldeZa.Tests;

public class MainWindowTests
{
    [AvaloniaFact]
    public async Task MainWindow_ShowsTabs_AndThePreviewAnswersCamIOData()
    {
        var window = OpenMain();
        var tabs = window.GetVisualDescendants().OfType<TabControl>().Single();
        Assert.Contains(tabs.Items.OfType<TabItem>(), t => (string)t.Header! == "Project");
        Assert.Contains(tabs.Items.OfType<TabItem>(), t => (string)t.Header! == "Camera Views");

        // Waits up to 50 × 100 ms = 5 s for Node to be detected.
        for (int i = 0; i < 50 && !Get<ProjectSetupViewModel>().IsNodeInstalled; i++)
            await Task.Delay(100);
        var project = NewProject("Preview");
        await UseNpm();
        await NodeServerManager.StartNodeServerAsync(project.FullPath);
        try
        {
            Assert.True(await WebViewProvider.WaitForServerAsync("http://localhost:3000/", 20, 250));
            Get<ProjectSetupViewModel>().NavigatePreviewCommand.Execute(null);

            var camera = Get<CameraViewModel>();
            string data = "";
            // Polls up to 100 × 200 ms = 20 s until the preview answers with a position.
            for (int i = 0; i < 100 && !data.Contains("Pos:"); i++)
            {
                await Task.Delay(200);
                data = await camera.RequestCamIOData();
            }
            // Coordinates may be in exponent form, so e is allowed in the numbers.
            Assert.Matches(@"Pos:[-\d.e]+,[-\d.e]+,[-\d.e]+@@.*@@Targ:", data);
        }
        finally
        {
            await Close(window);
        }
    }

    [AvaloniaFact]
    public async Task OpenRecent_OpensASavedProject_AndDropsAMissingOne()
    {
        var project = NewProject("Recent");
        var file = Path.Combine(project.FullPath, "Recent.3proj");
        project.IsSaved = true;
        project.SavedProjectFilePath = file;
        ProjectPersistence.SaveProject(Get<AppState>(), file);
        var gone = Path.Combine(project.FullPath, "Gone.3proj");
        // Exists when it is added; it is deleted only after the window opens.
        File.WriteAllText(gone, "x");
        SettingsManager.Instance.AddRecentFile(file);
        SettingsManager.Instance.AddRecentFile(gone);
        var window = OpenMain();
        File.Delete(gone);

        var menu = window.FindControl<MenuItem>("RecentProjectsMenu")!;
        var entry = menu.Items.OfType<MenuItem>().First(m => (string)m.Header! == file);
        // Cleared so the assert below shows the project came from the file.
        Get<AppState>().ProjectInfo = null!;
        await ((CommunityToolkit.Mvvm.Input.IAsyncRelayCommand)entry.Command!).ExecuteAsync(entry.CommandParameter);
        Assert.Equal(project.Id, Get<AppState>().ProjectInfo.Id);

        var vm = Get<MainWindowViewModel>();
        var texts = await Answering(() => vm.OpenRecentFileCommand.ExecuteAsync(gone), "Ok");
        // A missing file is reported and then dropped from the recent list.
        Assert.Contains("no longer exists", texts.Single());
        Assert.DoesNotContain(gone, SettingsManager.Instance.Current.RecentFiles);
        await Close(window);
    }

    [AvaloniaFact]
    public async Task SaveOnClose_SavedProjectSilently_UnsavedAsksAndCancelKeepsWindow()
    {
        var window = OpenMain();
        var project = NewProject("Closing");
        Assert.True(window.IsVisible);

        // Closing an unsaved project asks to save; Cancel keeps the window open. Waits until the
        // dialog is gone.
        var texts = await Answering(async () => { window.Close(); Dispatcher.UIThread.RunJobs(); await Until(() => window.OwnedWindows.Count == 0); }, "Cancel");
        Assert.Equal("Do you want to save current project?", texts.Single());
        Assert.True(window.IsVisible);

        project.IsSaved = true;
        project.SavedProjectFilePath = Path.Combine(project.FullPath, "Closing.3proj");
        // A saved project closes without a prompt and is written to its file.
        window.Close();
        Assert.False(window.IsVisible);
        Assert.True(File.Exists(project.SavedProjectFilePath));
        // Stops the Node processes left from the project setup.
        await NodeServerManager.KillAllNodeJs();
    }

    [AvaloniaFact]
    public async Task StatusBar_LeftClickTogglesNodeLog_RightClickClearsItAfterConfirmation()
    {
        var window = OpenMain();
        var status = window.FindControl<Border>("StatusBar")!;
        var log = window.FindControl<TextBox>("NodeLogPanel")!;
        var at = status.TranslatePoint(new Point(5, 5), window)!.Value;

        window.MouseDown(at, MouseButton.Left);
        window.MouseUp(at, MouseButton.Left);
        Assert.True(log.IsVisible);
        window.MouseDown(at, MouseButton.Left);
        window.MouseUp(at, MouseButton.Left);
        Assert.False(log.IsVisible);

        NodeService.Status.Log = "server started";
        // A right click asks before clearing; Yes clears the log.
        await Answering(async () => { window.MouseDown(at, MouseButton.Right); window.MouseUp(at, MouseButton.Right); await Until(() => NodeService.Status.Log == ""); }, "Yes");
        Assert.Equal("", NodeService.Status.Log);
        await Close(window);
    }

    [AvaloniaFact]
    public async Task SettingsWindow_SavesAndReadsBack_ResetRestoresDefaults_UpdateAnswers()
    {
        var window = OpenMain();
        var vm = new UserSettingsConfigViewModel(Get<AppState>());
        var settings = new UserSettingsConfig { DataContext = vm };
        vm.HostWindow = settings;
        settings.Show();
        // Index 2 is expected to store "Dark".
        settings.FindControl<ComboBox>("ThemeBox")!.SelectedIndex = 2;
        vm.CurrentUserSettings.AddGridSetting = false;
        await Answering(() => vm.SaveUserSettingsCommand.ExecuteAsync(null), "Ok");

        SettingsManager.Instance.Load();
        Assert.Equal("Dark", SettingsManager.CurrentSettings.UserSettings.Theme);
        Assert.False(SettingsManager.CurrentSettings.UserSettings.AddGridSetting);

        var reset = new UserSettingsConfigViewModel(Get<AppState>());
        // Reset asks first and then confirms, so two answers are queued.
        await Answering(() => reset.ResetUserSettingsCommand.ExecuteAsync(null), "Yes", "Ok");
        Assert.True(SettingsManager.CurrentSettings.UserSettings.AddGridSetting);
        Assert.Equal("System", SettingsManager.CurrentSettings.UserSettings.Theme);

        var texts = await Answering(() => Get<MainWindowViewModel>().CheckForUpdatesCommand.ExecuteAsync(null), "Ok");
        // Either message is accepted, depending on the platform and the download.
        Assert.Matches("Unsupported OS for updates|Download failed", texts.Single());
        await Close(window);
    }

    [AvaloniaFact]
    public async Task SettingsWindow_ExportLeavesTheProjectsIframe_ImportOfAFileThatIsNoConfigIsTold()
    {
        var window = OpenMain();
        var vm = new UserSettingsConfigViewModel(Get<AppState>());
        // FTP info saved in the FTP tab, then exported: the export leaves out the iframe, the project keeps it.
        var ftp = Get<FTPSetupViewModel>().CurrentFtpConfig;
        // Saved and in-project values are kept so both can be restored afterwards.
        var (savedWas, ftpWas) = (SettingsManager.Instance.GetFtpConfig(), (ftp.FtpHost, ftp.FtpUserName, ftp.FtpUserPassword, ftp.FtpRemoteFolder, ftp.IFrameHtml));
        (ftp.FtpHost, ftp.FtpUserName, ftp.FtpUserPassword, ftp.FtpRemoteFolder, ftp.IFrameHtml) = ("127.0.0.1", "user", "pass", "/site", "<iframe src=\"x\"></iframe>");
        await Answering(() => Get<FTPSetupViewModel>().SaveFtpInfoCommand.ExecuteAsync(null), "Ok");
        var exported = Path.Combine(TempDir(), "config.json");
        Picker.Next.Enqueue([exported]);
        await vm.ExportRestFtpCommand.ExecuteAsync(null);
        Assert.Contains("\"FtpHost\": \"127.0.0.1\"", File.ReadAllText(exported));
        Assert.DoesNotContain("<iframe", File.ReadAllText(exported));
        Assert.Equal("<iframe src=\"x\"></iframe>", ftp.IFrameHtml);
        (ftp.FtpHost, ftp.FtpUserName, ftp.FtpUserPassword, ftp.FtpRemoteFolder, ftp.IFrameHtml) = ftpWas;
        SettingsManager.Instance.SaveFtpConfig(savedWas);

        var file = Path.Combine(TempDir(), "notes.json");
        File.WriteAllText(file, "Shop notes, not a config");
        // Read before the import to show that a failed import changes nothing.
        var url = SettingsManager.Instance.GetRestData().WPUrl;
        Picker.Next.Enqueue([file]);
        var texts = await Answering(() => vm.ImportRestFtpCommand.ExecuteAsync(null), "Ok");
        Assert.StartsWith("Cannot read config data.", texts.Single());
        Assert.Equal(url, SettingsManager.Instance.GetRestData().WPUrl);
        await Close(window);
    }
}
