/*
 * Backs a user settings window. It edits the UserSettings object taken from
 * SettingsManager.CurrentSettings, persists it through SettingsManager.Instance, and closes the
 * window passed in through HostWindow after a save or reset. The view works with the theme as an
 * integer index, which is turned back into the "System", "Light" or "Dark" string whenever it
 * changes. Two static commands move the FTP configuration and REST data between SettingsManager
 * and a JSON file. The export writes the same FtpConfig/RestData shape that the import reads into
 * RestFtpDto.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AldeZa.Helpers;
using AldeZa.Models;
using AldeZa.Services;
using AldeZa.Views;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;

namespace AldeZa.ViewModels;

public partial class UserSettingsConfigViewModel : ViewModelBase
{
    private readonly AppState _appState;

    public UserSettingsConfigViewModel(AppState appState)
    {
        _appState = appState;

        // Initialize SelectedTheme based on config
        string configTheme = SettingsManager.CurrentSettings.UserSettings.Theme;
        // Any theme string other than the three known names maps to index 0; for example "Dark"
        // gives 2 and "Blue" gives 0.
        int themeIndex = configTheme switch
        {
            "System" => 0,
            "Light" => 1,
            "Dark" => 2,
            _ => 0
        };

        // The CurrentUserSettings initializer has already run, so the change callback has an
        // object to write to. The generated setter calls OnSelectedThemeChanged only when the
        // index differs from the field's starting 0. For "System" or an unrecognised name, the
        // stored Theme string is therefore left as it was.
        SelectedTheme = themeIndex;
    }

    /// <summary>
    /// Reads through to SettingsManager on every access and has no setter or change notification.
    /// </summary>
    public static bool AreTooltipsEnabled { get => SettingsManager.CurrentSettings.UserSettings.AreTooltipsEnabled; }

	[ObservableProperty]
	private int selectedTheme;
    private Window? _hostWindow;

    /// <summary>
    /// Set by whatever opens the window. Both closing paths use it null-conditionally, so without
    /// it the commands still save but leave the window open.
    /// </summary>
    public Window? HostWindow
    {
        get => _hostWindow;
        set
        {
            if (_hostWindow == value)
                return;

            _hostWindow = value;
        }
    }
    /// <summary>
    /// Starts as the very object held by SettingsManager.CurrentSettings, so edits made through
    /// bindings change what SettingsManager.Instance.Save persists.
    /// </summary>
    public UserSettings CurrentUserSettings { get; set; } = SettingsManager.CurrentSettings.UserSettings;

    [RelayCommand]
    private void CloseWindow()
    {
        HostWindow?.Close();
    }

    [RelayCommand]
    private async Task ResetUserSettings()
    {
        var result = await DialogHelper.ShowConfirmation(
            "Are you sure you want to reset all settings to their default values? This action cannot be undone.",
            "Confirm Reset",
            ButtonEnum.YesNo
        );

        // Any answer other than Yes cancels the reset with nothing changed.
        if (result != ButtonResult.Yes)
            return;

        // The defaults are copied property by property into the existing object rather than
        // replacing it. This keeps the instance that came from SettingsManager as the one saved
        // and still edited here. A property added to UserSettings needs its own line below to be
        // reset.
        var defaultSettings = new UserSettings();

        // Copy all properties from default instance
        CurrentUserSettings.WindowWidth = defaultSettings.WindowWidth;
        CurrentUserSettings.WindowHeight = defaultSettings.WindowHeight;
        CurrentUserSettings.Theme = defaultSettings.Theme;
        CurrentUserSettings.FixedPanelPosition = defaultSettings.FixedPanelPosition;
        CurrentUserSettings.HtmlMenuPosSetting = defaultSettings.HtmlMenuPosSetting;
        CurrentUserSettings.StartPageTextBox = defaultSettings.StartPageTextBox;
        CurrentUserSettings.ThemePickerSetting = defaultSettings.ThemePickerSetting;
        CurrentUserSettings.AddGridSetting = defaultSettings.AddGridSetting;
        CurrentUserSettings.AddStatsSetting = defaultSettings.AddStatsSetting;
        CurrentUserSettings.AddArrowHelperSetting = defaultSettings.AddArrowHelperSetting;
        CurrentUserSettings.AddAllHtmlSetting = defaultSettings.AddAllHtmlSetting;
        CurrentUserSettings.UseCullingSetting = defaultSettings.UseCullingSetting;
        CurrentUserSettings.RemoveGlobalImgSetting = defaultSettings.RemoveGlobalImgSetting;
        CurrentUserSettings.RaycastLimitedObjSetting = defaultSettings.RaycastLimitedObjSetting;
        CurrentUserSettings.CastShadowsObjSetting = defaultSettings.CastShadowsObjSetting;
        CurrentUserSettings.AddMissingUvObjSetting = defaultSettings.AddMissingUvObjSetting;
        CurrentUserSettings.CreatePlaneSetting = defaultSettings.CreatePlaneSetting;
        CurrentUserSettings.UseAdvConnSetting = defaultSettings.UseAdvConnSetting;
        CurrentUserSettings.SpriteUnlitedSetting = defaultSettings.SpriteUnlitedSetting;
        CurrentUserSettings.EnableARSetting = defaultSettings.EnableARSetting;
        CurrentUserSettings.AcceptAllFtpCertificates = defaultSettings.AcceptAllFtpCertificates;
        CurrentUserSettings.MinifyCodeOnFtpExport = defaultSettings.MinifyCodeOnFtpExport;

        // Save runs before the message, and the window closes only after the user dismisses it.
        SettingsManager.Instance.Save();

        await DialogHelper.ShowMessage(
            "Your settings have been reset. Changes will take effect the next time the application starts.",
            "Settings Reset"
        );

        HostWindow?.Close();
    }

    [RelayCommand]
    private async Task SaveUserSettings()
    {
        //Save object
        SettingsManager.Instance.Save();
        // The dialog is awaited, so the window stays open until the message is acknowledged.
        await DialogHelper.ShowMessage(
            "Settings have been saved. Changes will take effect the next time the application starts.",
            "Settings Saved");
        HostWindow?.Close();
    }

    [RelayCommand]
    private async Task LoadStarupFile()
    {
        // Without a top-level storage provider the command does nothing.
        var storageProvider = App.TopLevel?.StorageProvider;
        if (storageProvider is null) return;

        var options = new FilePickerOpenOptions
        {
            Title = "Open File",
            AllowMultiple = false,
            SuggestedStartLocation = await storageProvider.TryGetWellKnownFolderAsync(WellKnownFolder.Documents),
            FileTypeFilter =
            [
                new("Select Environment Image")
                {
                    // The first filter offers image types and HTML; the second entry lets any file
                    // be chosen.
                    Patterns = ["*.bmp", "*.jpg", "*.png", "*.gif", "*.html"]
                },
                FilePickerFileTypes.All
            ]
        };

        var files = await storageProvider.OpenFilePickerAsync(options);

        if (files is null || files.Count == 0) return;

        // Only a file with a local file-system path is accepted. The path itself, not the file's
        // contents, is stored as the start page setting.
        var filePath = files[0].TryGetLocalPath();
        if (string.IsNullOrEmpty(filePath)) return;

        try
        {
            CurrentUserSettings.StartPageTextBox = filePath;
        }
        catch (Exception ex)
        {
            await DialogHelper.ShowMessage(
                $"Cannot read file from disk. Original error: {ex.Message}",
                "Error Loading Startup File");
        }
    }

    /// <summary>
    /// Reads the property instead of the parameter; both hold the same number here. Indexes outside
    /// 0–2 leave Theme unchanged.
    /// </summary>
    partial void OnSelectedThemeChanged(int value)
    {
        // Convert the integer value to the corresponding string
        if (SelectedTheme == 0)
            CurrentUserSettings.Theme = "System";
        else if (SelectedTheme == 1)
            CurrentUserSettings.Theme = "Light";
        else if (SelectedTheme == 2)
            CurrentUserSettings.Theme = "Dark";
    }

    /// <summary>
    /// Static, so it takes its data from SettingsManager.Instance and not from this view model's
    /// state. A cancelled save picker ends the command without writing anything.
    /// </summary>
    [RelayCommand]
    private static async Task ExportRestFtp()
    {
        var topLevel = App.TopLevel;
        if (topLevel?.StorageProvider is null)
            return;

        var storage = topLevel.StorageProvider;
        var saveOptions = new FilePickerSaveOptions
        {
            Title = "Select file",
            SuggestedFileName = "AldeZaFtpRestConfig",
            DefaultExtension = "json",
            ShowOverwritePrompt = true
        };
        var file = await storage.SaveFilePickerAsync(saveOptions);
        if (file is null || string.IsNullOrEmpty(file.Path.ToString()))
            return;

        // The FTP getter hands back the stored object, which may be the FTP tab's live config, so a
        // copy is exported and clearing its iframe fields below leaves the live config alone.
        var data = new
        {
            FtpConfig = DeepCopyHelper.Clone(SettingsManager.Instance.GetFtpConfig())!,
            RestData = SettingsManager.Instance.GetRestData()
        };
        data.FtpConfig.IFrameCss = string.Empty;
        data.FtpConfig.IFrameHtml = string.Empty;

        // Property names are written as declared, matching RestFtpDto, so ImportRestFtp can read
        // the file back with default options.
        string json = JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = true });

        // The writer is declared last and so is disposed first, flushing its text before the
        // stream closes.
        await using var stream = await file.OpenWriteAsync();
        await using var writer = new System.IO.StreamWriter(stream);
        await writer.WriteAsync(json);
    }
    
    [RelayCommand]
    private static async Task ImportRestFtp()
    {
        var topLevel = App.TopLevel;
        if (topLevel?.StorageProvider is null)
            return;

        var storage = topLevel.StorageProvider;
        var options = new FilePickerOpenOptions
        {
            Title = "Load config data",
            AllowMultiple = true,
            FileTypeFilter = new[]
            {
                new FilePickerFileType("AldeZa Config") { Patterns = ["*.json"] },
                FilePickerFileTypes.All
            }
        };

        var result = await storage.OpenFilePickerAsync(options);
        if (result == null || result.Count == 0)
            return;

        // Several files may be selected, but only the first one is read.
        await using var stream = await result[0].OpenReadAsync();
        using var reader = new System.IO.StreamReader(stream);
        string data = await reader.ReadToEndAsync();

        // A file whose JSON does not match is reported and changes nothing; the JSON literal null
        // gives null and leaves the settings untouched too.
        RestFtpDto? loadedData;
        try
        {
            loadedData = JsonSerializer.Deserialize<RestFtpDto>(data);
        }
        catch (JsonException ex)
        {
            await DialogHelper.ShowMessage(
                $"Cannot read config data. Original error: {ex.Message}",
                "Error Loading Config Data");
            return;
        }
        if (loadedData == null)
            return;

        // The FTP config is saved before the REST data. A section missing from the JSON keeps the
        // new() default from RestFtpDto and is saved in that form.
        SettingsManager.Instance.SaveFtpConfig(loadedData.FtpConfig);
        SettingsManager.Instance.SaveRestData(loadedData.RestData);
    }

    /// <summary>
    /// Shared shape for export and import. Each property starts as a fresh instance, so a JSON
    /// object that lacks one still yields a non-null value.
    /// </summary>
    public class RestFtpDto
    {
        public MyFtpConfig FtpConfig { get; set; } = new();
        public RestData RestData { get; set; } = new();
    }
}
