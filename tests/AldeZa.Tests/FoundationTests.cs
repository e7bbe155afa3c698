using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using AldeZa.Helpers;
using AldeZa.ViewModels;
using AldeZa.Views;

namespace AldeZa.Tests;

public class FoundationTests
{
    [AvaloniaFact]
    public async Task LicenceWindow_Offline_RefusesAndKeepsWindowOpen()
    {
        var vm = new LScreenViewModel();
        var window = new LScreen { DataContext = vm };
        window.Show();

        await vm.InitChecks();
        Assert.False(await vm.CheckOffline());

        Assert.False(vm.ImportEnabled);
        Assert.False(vm.BuyNowEnabled);
        Assert.True(vm.MessageVisible);
        Assert.Contains("not connected to internet", window.FindControl<TextBlock>("MessageBlock")!.Text);

        window.Close();
        // The window refuses to close while the offline check fails, so it stays visible after
        // Close.
        Assert.True(window.IsVisible);
        // Stops the view model's timer so it does not keep running after the test.
        vm.StopTimer();
    }

    [AvaloniaFact]
    public async Task LicenceWindow_ClosedWithChecksPassed_OpensTheMainWindow()
    {
        var desktop = new ClassicDesktopStyleApplicationLifetime();
        var vm = new LScreenViewModel();
        var licence = App.ShowLicenceWindow(desktop, vm);
        vm.Checks = true; // as a trial started or a licence imported in the window leaves it
        await vm.CancelBtnClickCommand.ExecuteAsync(null);

        Assert.False(licence.IsVisible);
        var main = Assert.IsType<MainWindow>(desktop.MainWindow);
        Assert.True(main.IsVisible);
        main.Close();
        // Cleared so later tests do not start with this test's main window.
        App.MainWindow = null;
    }

    [AvaloniaFact]
    public async Task CheckOffline_StoredLicence_RefusedAndAttemptLimitHolds()
    {
        SgrStrict.SgwStrict(Guid.NewGuid().ToString());
        // The licence text is stored in base64url form: padding trimmed, '+' and '/' replaced by
        // '-' and '_'.
        var licence = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(
            "<License><Expiration>2099-01-01T00:00:00Z</Expiration></License>")).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        Rwr.WrV(new Dictionary<string, string> { ["lx"] = licence, ["pkx"] = "key", ["cx"] = "0", ["dx"] = DateTime.UtcNow.ToString("o") });

        var vm = new LScreenViewModel();
        Assert.False(await vm.CheckOffline());
        Assert.Contains("Your license is invalid", vm.MessageText);

        // With cx set to the settings' Cx value, the same check reports the offline limit instead
        // of the invalid licence.
        Rwr.WrV(new Dictionary<string, string> { ["cx"] = SettingsManager.CurrentSettings.Cx.ToString() });
        Assert.False(await vm.CheckOffline());
        Assert.Contains("Offline usage limit reached", vm.MessageText);

        // lx written back empty so the licence stored above is not left for later tests.
        Rwr.WrV(new Dictionary<string, string> { ["lx"] = "" });
    }

    [AvaloniaFact]
    public void RecentFiles_NewestFirstCappedAndSettingsRoundTrip()
    {
        var manager = SettingsManager.Instance;
        manager.Current.RecentFiles.Clear();
        var dir = Directory.CreateTempSubdirectory("recent-").FullName;
        var files = Enumerable.Range(0, 17).Select(i => Path.Combine(dir, $"p{i}.3proj")).ToList();
        for (int i = 0; i < files.Count; i++)
        {
            File.WriteAllText(files[i], "x");
            // Write times i minutes ahead make files[16] the newest by time as well as the last
            // added.
            File.SetLastWriteTime(files[i], DateTime.Now.AddMinutes(i));
            manager.AddRecentFile(files[i]);
        }

        // 17 added against a cap of 15, so the two oldest are dropped.
        Assert.Equal(15, manager.Current.RecentFiles.Count);
        Assert.DoesNotContain(files[0], manager.Current.RecentFiles);
        Assert.Equal(files[16], manager.GetSortedRecentFiles()[0]);

        manager.Current.UserSettings.Theme = "Dark";
        manager.Save();
        manager.Current.UserSettings.Theme = "Light";
        manager.Load();
        Assert.Equal("Dark", manager.Current.UserSettings.Theme);
        Assert.Equal(15, manager.Current.RecentFiles.Count);

        // A file cut short (a crash while saving) loads as the defaults.
        var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), ".config", "AldeZa", "settings.json");
        var saved = File.ReadAllText(path);
        // Keeps half the text plus one character, e.g. 101 of 200, so the file is truncated JSON
        // and never empty.
        File.WriteAllText(path, saved[..(saved.Length / 2 + 1)]);
        manager.Load();
        Assert.Equal("System", manager.Current.UserSettings.Theme);
        // The saved text is restored and reloaded so later tests read the real settings.
        File.WriteAllText(path, saved);
        manager.Load();
    }
}
