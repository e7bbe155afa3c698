/*
 * Drives the license screen: it checks connectivity and the stored license value, then lets the
 * user start a trial, import a license file, revoke the current license or open the pricing page.
 * It talks to a web API, sending a bearer token obtained through a client-credentials flow. Each
 * server result is written through Rwr.WrV under short keys and read back with Rwr.RrV, so
 * CheckLic, CheckOffline and RequestRevokeAsync depend on what InitChecks, StartAsync, ImportMyLic
 * and Regenerate stored earlier. The Checks flag holds the outcome of the last operation. It
 * decides whether leaving the screen closes the host window or starts a one-second timer that
 * shuts the application down.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AldeZa.Helpers;
using AldeZa.Models;
using Microsoft.Identity.Client;
using Microsoft.IdentityModel.Tokens;
using MsBox.Avalonia.Enums;
using Newtonsoft.Json;
using Standard.Licensing;
using Standard.Licensing.Validation;
using ButtonResult = MsBox.Avalonia.Enums.ButtonResult;

namespace AldeZa.ViewModels;

public partial class LScreenViewModel : ViewModelBase
{
    /// <summary>
    /// Age limit for the cached client secret: GetAccessTokenAsync fetches it again once 60 minutes
    /// have passed since lastFetch.
    /// </summary>
    private const int TtlMinutes = 60;
    /// <summary>
    /// Static, so every instance of this view model shares the fetched secret and its fetch time;
    /// empty means nothing has been fetched yet.
    /// </summary>
    private static string cachedSecret = string.Empty;
    /// <summary>
    /// Starting at MinValue makes the first elapsed-time check far exceed TtlMinutes, so the first
    /// token request always fetches the secret.
    /// </summary>
    private static DateTime lastFetch = DateTime.MinValue;
    private UserInfo? ui;
    /// <summary>
    /// Created lazily on first access, so Ui is never null, even before InitChecks fills it.
    /// </summary>
    public UserInfo Ui => ui ??= new UserInfo();

    /// <summary>
    /// Every method below changes DefaultRequestHeaders on this one client (Authorization, Accept,
    /// ConnectionClose), and those values stay in place for all later requests through it,
    /// including CheckUser and RequestRevokeAsync, which set no headers themselves.
    /// </summary>
    private readonly HttpClient httpClientInstance = HttpClientProvider.Instance;

    /// <summary>
    /// Enables the trial entry; only InitChecks sets it true, and only when no license is stored
    /// and CheckUser allows this machine.
    /// </summary>
    [ObservableProperty]
    public partial bool TriBoxEnabled { get; set; }

    [ObservableProperty]
    public partial bool ImportEnabled { get; set; } = true;

    [ObservableProperty]
    public partial bool BuyNowEnabled { get; set; } = true;

    [ObservableProperty]
    public partial bool RequestRevokeEnabled { get; set; } = true;

    [ObservableProperty]
    public partial bool MessageVisible { get; set; }

    [ObservableProperty]
    public partial bool CancelEnabled { get; set; }

    [ObservableProperty]
    public partial string MessageText { get; set; } = string.Empty;

    /// <summary>
    /// Starts gray and is switched to teal on success messages; nothing in this class sets it back
    /// to gray.
    /// </summary>
    [ObservableProperty]
    public partial IBrush MessageBrush { get; set; } = Brushes.Gray;

    public static bool AreTooltipsEnabled => SettingsManager.CurrentSettings.UserSettings.AreTooltipsEnabled;
    /// <summary>
    /// Outcome of the last license operation; CanClose, CancelBtnClick and ESCCloseKeyDown read it
    /// to choose between closing the window and shutting down.
    /// </summary>
    public bool Checks { get; set; }

    private readonly DispatcherTimer _timer;
    private Window? _hostWindow;
    /// <summary>
    /// Window that is closed when the user leaves with Checks true; assigning the same instance
    /// again does nothing.
    /// </summary>
    public Window? HostWindow
    {
        get => _hostWindow;
        set
        {
            if (ReferenceEquals(_hostWindow, value)) return;
            _hostWindow = value;
        }
    }

    public LScreenViewModel()
    {
        // Fires once in practice: Timer_Tick stops it before shutting down, so a refused close
        // leads to shutdown after one second.
        _timer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(1)
        };
        _timer.Tick += Timer_Tick;
    } 

    /// <summary>
    /// Sets the screen's initial state. Offline, every action is disabled. With no stored lx value,
    /// the server is asked whether this hardware may run the software. With a stored value, Ui is
    /// rebuilt from the stored keys.
    /// </summary>
    public async Task InitChecks()
    {
        var checkOnline = await NetworkCheck.IsOnlineAsync();

        if (!checkOnline)
        {
            TriBoxEnabled = false;
            ImportEnabled = false;
            RequestRevokeEnabled = false;
            BuyNowEnabled = false;
            MessageVisible = true;
            return;
        }

        // An empty lx value means this machine holds no license yet.
        if (string.IsNullOrEmpty(Rwr.RrV("lx")))
        {
            // A false result blocks the trial, but ImportEnabled stays as it was, so the user can
            // still import a license file.
            var result = await CheckUser();

            if (!result)
            {
                MessageText = "This computer is not allowed to run this software.\nPlease import your license or contact support.";
                MessageVisible = true;
                TriBoxEnabled = false;
                RequestRevokeEnabled = false;
                Checks = false;
                return;
            }

            TriBoxEnabled = true;
            MessageText = "No license file.\nPlease import your license or start free trial.";
            Checks = false;
            CancelEnabled = true;
            RequestRevokeEnabled = false;
            MessageVisible = true;

            // Stores a new random GUID through SgrStrict and reads it back as Ui.Id; the hardware
            // parts are saved under hx and px because StartAsync later sends them from storage.
            SgrStrict.SgwStrict(Guid.NewGuid().ToString());
            var ms = HardwareInfo.GetMS();
            var ps = HardwareInfo.GetPS();
            Ui.Id = Guid.Parse(SgrStrict.SgwlStrict());
            Ui.HardId = ms + "-" + ps;
            Rwr.WrV(new Dictionary<string, string>
            {
                ["hx"] = ms,
                ["px"] = ps
            });
        }
        else
        {
            // A license is stored, so Ui comes from stored values and the trial entry stays
            // disabled.
            Ui.Id = Guid.Parse(SgrStrict.SgwlStrict());
            Ui.HardId = Rwr.RrV("hx") + "-" + Rwr.RrV("px");
            Ui.Name = Rwr.RrV("ux");
            Ui.Email = Rwr.RrV("emx");
            Ui.Ltext = Rwr.RrV("lx");
            TriBoxEnabled = false;
            MessageVisible = true;
        }
    }

    [RelayCommand]
    private async Task StartAsync()
    {
        // Starts a free trial: asks the GetF endpoint to create a license for the entered name and
        // email and, on success, stores it so the screen can close.
        if (string.IsNullOrWhiteSpace(Ui.Name) || string.IsNullOrWhiteSpace(Ui.Email))
        {
            await DialogHelper.ShowMessage("Please enter your name and email.", "Empty Fields");
            return;
        }

        try
        {
            var accessToken = await GetAccessTokenAsync();
            if (string.IsNullOrEmpty(accessToken))
                return;

            httpClientInstance.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            // Name and email are URL-escaped; the GUID and the stored hardware values go into the
            // query as they are.
            var url = $"{ApiConfig.BaseUrl}/GetF?Name={Uri.EscapeDataString(Ui.Name)}&Email={Uri.EscapeDataString(Ui.Email)}&GuId={SgrStrict.SgwlStrict()}&hid={Rwr.RrV("hx")}&pid={Rwr.RrV("px")}";

            using var response = await httpClientInstance.GetAsync(url, HttpCompletionOption.ResponseContentRead);
            // The reply is a JSON list of strings whose last element is a numeric status.
            var serverResponse = JsonConvert.DeserializeObject<List<string>>(await response.Content.ReadAsStringAsync());

            // Any nonzero status counts as success, and elements 0 to 2 are stored as lx, pkx and
            // gx; for example ["L","K","G","1"] stores lx=L, pkx=K and gx=G. A non-numeric status
            // throws and is swallowed by the empty catch, leaving all state unchanged.
            if (serverResponse != null && int.Parse(serverResponse.Last()) != 0)
            {
                Rwr.WrV(new Dictionary<string, string>
                {
                    ["frx"] = "1",
                    ["lx"] = serverResponse[0],
                    ["pkx"] = serverResponse[1],
                    ["gx"] = serverResponse[2],
                    ["ux"] = Ui.Name,
                    ["emx"] = Ui.Email
                });

                Checks = true;
                Ui.Ltext = serverResponse[0];
                TriBoxEnabled = false;
                MessageText = "Congratulations! Your license has been successfully created.\nYou can now begin using the software.";
                MessageBrush = Brushes.Teal;
                MessageVisible = true;
                CancelEnabled = true;
            }
            else
            {
                // On a zero status the trial entry stays enabled so the user can try again.
                Checks = false;
            }
        }
        catch
        {
        }
    }

    [RelayCommand]
    private async Task ImportClickAsync()
    {
        var topLevel = App.TopLevel;
        // No top-level or storage provider means no picker can be shown, so nothing happens.
        if (topLevel?.StorageProvider is not { } storageProvider)
            return;

        var options = new FilePickerOpenOptions
        {
            Title = "Import License",
            AllowMultiple = false,
            SuggestedStartLocation = await storageProvider
                .TryGetWellKnownFolderAsync(WellKnownFolder.Documents),
            FileTypeFilter = new FilePickerFileType[]
            {
                new ("AldeZa License")
                {
                    Patterns = new[] { "*.lic" }
                }
            }
        };

        var files = await storageProvider.OpenFilePickerAsync(options);
        // A cancelled picker returns no files and ends the import.
        if (files == null || files.Count == 0)
            return;

        var file = files[0];
        var myStream = await File.ReadAllTextAsync(file.Path.LocalPath);
        var fInfo = new FileInfo(file.Path.LocalPath);

        await ImportMyLic(myStream, fInfo);
    }

    /// <summary>
    /// Asks the CheckUser endpoint whether this hardware, together with the stored gx id (or "0"
    /// when none is stored), may run the software; a reply of zero or less sets Checks true. On an
    /// HTTP error a dialog is shown and Checks keeps its earlier value, which is then returned.
    /// </summary>
    private async Task<bool> CheckUser()
    {
        var ms = HardwareInfo.GetMS();
        var ps = HardwareInfo.GetPS();
        var g = !string.IsNullOrEmpty(Rwr.RrV("gx")) ? Rwr.RrV("gx") : "0";

        try
        {
            var url = $"{ApiConfig.BaseUrl}/CheckUser?hid={ms}&pid={ps}&lid={g}";

            using var response = await httpClientInstance.GetAsync(url, HttpCompletionOption.ResponseContentRead);
            response.EnsureSuccessStatusCode();

            var getResponse = JsonConvert.DeserializeObject<int>(await response.Content.ReadAsStringAsync());
            Checks = getResponse <= 0;
        }
        catch (HttpRequestException ex)
        {
            await DialogHelper.ShowMessage(
                "Message: " + ex.Message,
                "System Exception!");
        }

        return Checks;
    }

    /// <summary>
    /// Online verification. If the last successful check (dx) was less than an hour ago, it reports
    /// success without a request. Otherwise it sends the stored lx value to CheckF, and the last
    /// element of the reply selects the outcome.
    /// </summary>
    public async Task<bool> CheckLic()
    {
        // A missing or unparsable dx becomes DateTime.MinValue, so the one-hour shortcut is
        // skipped and the server is asked.
        var lastChDate = GetParsedDate(Rwr.RrV("dx"));

        // Example: dx at 10:00 UTC and now 10:40 UTC gives 40 minutes, under one hour, so the
        // method returns true without contacting the server.
        if ((DateTime.UtcNow - lastChDate) < TimeSpan.FromHours(1))
        {
            MessageText =
                $"Congratulations! License is valid.\n" +
                $"Last checked at {lastChDate:yyyy-MM-dd HH:mm:ss}.";
            MessageBrush = Brushes.Teal;
            TriBoxEnabled = false;
            ImportEnabled = true;
            BuyNowEnabled = true;
            Checks = true;
            return Checks;
        }

        var accessToken = await GetAccessTokenAsync();
        if (string.IsNullOrEmpty(accessToken))
            return Checks = false;

        try
        {
            // Resets Accept before adding JSON, so repeated calls do not stack duplicate Accept
            // values on the shared client.
            httpClientInstance.DefaultRequestHeaders.Accept.Clear();
            httpClientInstance.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            httpClientInstance.DefaultRequestHeaders.ConnectionClose = true;
            httpClientInstance.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            var url = ApiConfig.BaseUrl + "/CheckF?myStream=" + Rwr.RrV("lx");

            using var response = await httpClientInstance.GetAsync(url, HttpCompletionOption.ResponseContentRead);
            response.EnsureSuccessStatusCode();

            var getResponse = JsonConvert.DeserializeObject<List<string>>(await response.Content.ReadAsStringAsync());

            if (getResponse is not { Count: > 0 })
            {
                MessageText = "License check returned no data.";
                return Checks = false;
            }

            // Status 0 means invalid, 1 means registered with days left in element 1, 2 triggers
            // regeneration, and any other number is reported as unexpected.
            switch (int.Parse(getResponse.Last()))
            {
                case 0:
                    MessageText = "Your license is invalid.\nIf you want to use our software please click buy now button or\nimport your license.";
                    TriBoxEnabled = false;
                    ImportEnabled = true;
                    BuyNowEnabled = true;
                    Checks = false;
                    break;

                case 1:
                    // Only a positive day count renews dx and resets the offline counter cx to 0,
                    // which restarts both the one-hour shortcut here and the limits in
                    // CheckOffline.
                    if (int.Parse(getResponse[1]) > 0)
                    {
                        Rwr.WrV(new Dictionary<string, string>
                        {
                            ["dx"] = DateTime.UtcNow.ToString("o"),
                            ["cx"] = "0"
                        });

                        MessageText =
                            $"Congratulations! License is registered to {Rwr.RrV("ux")}.\n" +
                            $"Your license will remain valid for {getResponse[1]} days.";
                        MessageBrush = Brushes.Teal;
                        TriBoxEnabled = false;
                        ImportEnabled = true;
                        BuyNowEnabled = true;
                        Checks = true;
                    }
                    else
                    {
                        MessageText = "Your license is expired.\nIf you want to use our software please click buy now button or\nimport your license.";
                        TriBoxEnabled = false;
                        ImportEnabled = true;
                        BuyNowEnabled = true;
                        Checks = false;
                    }
                    break;
                    
                case 2:
                    // Regenerate waits a minute before its request, so this case holds the caller
                    // for at least that long; Checks is set true whatever Regenerate returned.
                    await Regenerate();
                    Checks = true;
                    break;

                default:
                    MessageText = "License check returned unexpected result.";
                    Checks = false;
                    break;
            }
        }
        catch (HttpRequestException ex)
        {
            await DialogHelper.ShowMessage(
                "Something went wrong. Error: " + ex.Message,
                "Check error. System Exception!");
        }
        catch
        {
        }

        return Checks;
    }

    /// <summary>
    /// Offline verification, used when no network is available. It needs a stored lx value. It is
    /// bounded by the days since dx (setting Dx) and by the count of offline checks cx (setting
    /// Cx). It then validates the license locally with Standard.Licensing.
    /// </summary>
    public async Task<bool> CheckOffline()
    {
        // Awaiting an empty WhenAll completes at once; the rest of the method runs synchronously.
        await Task.WhenAll([]);

        if (string.IsNullOrEmpty(Rwr.RrV("lx")))
        {
            MessageText =
                "Your device is not connected to internet.\n" +
                "License operations are currently disabled.\n" +
                "License status cannot be verified.";
            Checks = false;

            return Checks;
        }

        // A missing or non-numeric cx counts as zero attempts.
        if (!int.TryParse(Rwr.RrV("cx"), out var attempts))
            attempts = 0;

        var firstRunDate = GetParsedDate(Rwr.RrV("dx"));

        // Example: with Dx of 7 and a dx seven days and one hour old, or with Cx of 5 and cx
        // already at 5, the check is refused before the license is even loaded.
        if (DateTime.UtcNow > firstRunDate.AddDays(SettingsManager.CurrentSettings.Dx) ||
            attempts >= SettingsManager.CurrentSettings.Cx)
        {
            MessageText =
                "Please connect to the internet to verify your license.\n" +
                "Offline usage limit reached or license expired.";
            Checks = false;

            return Checks;
        }

        // The stored lx value is base64url text of the license document, decoded before loading;
        // pkx holds the public key used for the signature check.
        var loaded = License.Load(Base64UrlEncoder.Decode(Rwr.RrV("lx")));
        var pprKey = Rwr.RrV("pkx");

        // Expiry is measured against the time two days ago, so a license that expired less than
        // two days ago still passes; AssertValidLicense yields one failure per failed rule.
        var failures = loaded.Validate()
                             .ExpirationDate(DateTime.UtcNow.AddDays(-2))
                             .And()
                             .Signature(pprKey)
                             .AssertValidLicense()
                             .ToList();

        if (failures.Count > 0)
        {
            MessageText =
                "Your device is not connected to internet.\n" +
                "License operations are currently disabled.\n" +
                "Your license is invalid.";
            Checks = false;
        }
        else
        {
            MessageBrush = Brushes.Teal;
            // Each success increments cx and stamps dx with now, so the Dx window runs from the
            // last successful check. Because CheckLic's one-hour shortcut also reads dx, an
            // offline success within the past hour lets CheckLic report validity without a
            // request.
            Rwr.WrV(new Dictionary<string, string>
            {
                ["cx"] = (attempts + 1).ToString(CultureInfo.CurrentCulture),
                ["dx"] = DateTime.UtcNow.ToString("o")
            });

            MessageText =
                "Your device is not connected to internet.\n" +
                "License operations are currently disabled.\n" +
                "Your license is valid.";
            Checks = true;
        }

        return Checks;
    }

    [RelayCommand]
    private static void OpenBuyNow()
    {
        try
        {
            var topLevel = App.TopLevelWindow as TopLevel;
            var launcher = topLevel?.Launcher;
            if (launcher != null)
                launcher.LaunchUriAsync(new Uri("https://vendor.example/pricing"));
        }
        catch
        {
            // ignored
        }
    }

    /// <summary>
    /// Activates a license from file text. It sends the text with the hardware parts and stored gx
    /// to the GetAuth endpoint. On success it stores the returned values, refreshes Ui and writes
    /// the activated license back to the source file. It returns false only for empty input or a
    /// missing token; the activation result is held in Checks and MessageText.
    /// </summary>
    public async Task<bool> ImportMyLic(string myStream, FileInfo fInfo)
    {
        if (string.IsNullOrEmpty(myStream))
            return false;

        var ms = HardwareInfo.GetMS();
        var ps = HardwareInfo.GetPS();
        // Falls back to "0" when no gx is stored, the same rule CheckUser uses.
        var g = !string.IsNullOrEmpty(Rwr.RrV("gx")) ? Rwr.RrV("gx") : "0";

        var accessToken = await GetAccessTokenAsync();
        if (string.IsNullOrEmpty(accessToken))
            return false;

        var url = $"{ApiConfig.BaseUrl}/GetAuth?myStream={myStream}&hid={ms}&pid={ps}&lid={g}";

        try
        {
            httpClientInstance.DefaultRequestHeaders.Accept.Clear();
            httpClientInstance.DefaultRequestHeaders.ConnectionClose = true;
            httpClientInstance.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            httpClientInstance.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            using var response = await httpClientInstance.GetAsync(url, HttpCompletionOption.ResponseContentRead);
            response.EnsureSuccessStatusCode();

            var getResponse = JsonConvert.DeserializeObject<List<string>>(await response.Content.ReadAsStringAsync());

            // Status 0 or 5 takes the error branch; every other number is treated as activated.
            if (getResponse is not null &&
                int.Parse(getResponse.Last()) != 0 &&
                int.Parse(getResponse.Last()) != 5)
            {
                // Reply layout: 0 is the license text, 1 the key, 2 an optional id, 3 the name and
                // 4 the email; the current hardware parts replace any stored hx and px.
                var queryRec = new Dictionary<string, string>
                {
                    ["frx"] = "1",
                    ["ux"] = getResponse[3],
                    ["emx"] = getResponse[4],
                    ["lx"] = getResponse[0],
                    ["pkx"] = getResponse[1],
                    ["hx"] = ms,
                    ["px"] = ps
                };

                // An empty id element leaves any previously stored gx in place.
                if (!string.IsNullOrEmpty(getResponse[2]))
                    queryRec["gx"] = getResponse[2];

                Rwr.WrV(queryRec);

                Checks = true;
                Ui.Ltext = getResponse[0];
                TriBoxEnabled = false;
                MessageText = "Congratulations!\nYour license has been successfully activated.";
                MessageBrush = Brushes.Teal;
                MessageVisible = true;
                ImportEnabled = false;
                BuyNowEnabled = false;
                RequestRevokeEnabled = true;
                // Ui.Id becomes Guid.Empty when the stored gx is not a GUID.
                Ui.Id = Guid.TryParse(Rwr.RrV("gx"), out var id) ? id : Guid.Empty;
                Ui.HardId = Rwr.RrV("hx") + "-" + Rwr.RrV("px");
                Ui.Name = Rwr.RrV("ux");
                Ui.Email = Rwr.RrV("emx");

                // Overwrites the chosen file with the stored lx value, now the server's; a write
                // failure is ignored because activation has already been stored.
                try
                {
                    await using var outputFile = new StreamWriter(fInfo.FullName);
                    await outputFile.WriteAsync(Rwr.RrV("lx"));
                }
                catch
                {
                    // ignored
                }
            }
            else
            {
                // Element 0 carries the server's message; when the reply is null the message ends
                // empty. Status 5 still sets Checks true, so the screen can be closed.
                MessageText = "Error activation.\nMessage from server: " + getResponse?[0];
                MessageVisible = true;
                Checks = getResponse is not null && int.Parse(getResponse.Last()) == 5;
            }
        }
        catch (HttpRequestException ex)
        {
            MessageText = "Error.\nMessage from server: " + ex.Message;
        }

        return true;
    }

    [RelayCommand]
    private async Task RequestRevokeAsync()
    {
        if (string.IsNullOrEmpty(Rwr.RrV("lx")) || string.IsNullOrEmpty(Rwr.RrV("gx")))
            return;

        var msgResponse = await DialogHelper.ShowConfirmation(
            "Are you certain you want to revoke your license? Once revoked, the application will no longer be usable.",
            "Application Warning!",
            ButtonEnum.YesNo);

        if (msgResponse == ButtonResult.No)
            return;

        try
        {
            var url = $"{ApiConfig.BaseUrl}/Revoke?myStream={Rwr.RrV("lx")}&guId={Rwr.RrV("gx")}";

            using var response = await httpClientInstance.GetAsync(url, HttpCompletionOption.ResponseContentRead);
            response.EnsureSuccessStatusCode();

            var getResponse = JsonConvert.DeserializeObject<List<string>>(await response.Content.ReadAsStringAsync());

            // A null or empty reply is reported without changing any stored value.
            if (getResponse is not { Count: > 0 })
            {
                MessageText = "Error deactivating license.\nNo response from server.";
                TriBoxEnabled = false;
                return;
            }

            if (int.Parse(getResponse.Last()) == 0)
            {
                MessageText = "Error deactivating license.\n" + getResponse[0];
                TriBoxEnabled = false;
            }
            else
            {
                MessageText = "Congratulations! Your license has been successfully deactivated.\nIt will remain valid and can now be transferred to another device.";
                TriBoxEnabled = false;
                ImportEnabled = true;
                BuyNowEnabled = true;
                RequestRevokeEnabled = false;

                // Clearing lx makes the next InitChecks treat the machine as unlicensed; gx, hx,
                // px, name and email remain stored.
                Rwr.WrV(new Dictionary<string, string>
                {
                    ["lx"] = "",
                    ["pkx"] = ""
                });

                Checks = false;

                // Element 0 of a successful reply is the license text offered for saving, so it
                // can be imported on another device.
                await SaveLToFile(getResponse[0]);
            }
        }
        catch (HttpRequestException ex)
        {
            await DialogHelper.ShowMessage(
                ex.Message + " Please check if you have internet connection.",
                "License check error. System Exception!");
        }
    }

    /// <summary>
    /// Asks whether to keep the revoked license text and, if Yes, writes it to a .lic file the user
    /// chooses; write errors are shown in a dialog.
    /// </summary>
    private static async Task SaveLToFile(string myStream)
    {
        var message = await DialogHelper.ShowConfirmation(
            "Save license for later use?",
            "Save License",
            ButtonEnum.YesNo);

        // Any answer other than Yes, including a closed dialog, skips saving.
        if (message != ButtonResult.Yes) return;

        var topLevel = App.TopLevel;
        if (topLevel?.StorageProvider is not { } storageProvider)
            return;

        var options = new FilePickerSaveOptions
        {
            Title = "Save License",
            DefaultExtension = "lic",
            FileTypeChoices =
            [
                new FilePickerFileType("AldeZa License")
                {
                    Patterns = new[] { "*.lic" }
                }
            ]
        };

        var file = await storageProvider.SaveFilePickerAsync(options);
        if (file == null)
            return;

        var filePath = file.Path.LocalPath;

        try
        {
            await using var outputFile = new StreamWriter(filePath);
            await outputFile.WriteAsync(myStream);

            await DialogHelper.ShowMessage(
                "License saved successfully as AldeZaLicense.lic",
                "License information");
        }
        catch (Exception e)
        {
            await DialogHelper.ShowMessage($"The write process failed: {e}", "Error");
        }
    }

    /// <summary>
    /// Gets an application token through the client-credentials flow. The client secret comes from
    /// the AppInfoGet endpoint as base64 text and is cached for TtlMinutes. It is decoded as UTF-8
    /// and passed to MSAL with the tenant's authority. Any failure returns an empty string, which
    /// every caller checks before going on; only MSAL errors also show a dialog.
    /// </summary>
    public async Task<string> GetAccessTokenAsync()
    {
        try
        {
            var clientId = ApiConfig.ClientId;
            var tenantId = ApiConfig.TenantId;
            var teeke    = ApiConfig.ApiScope;
            var secretUri = ApiConfig.BaseUrl + "/AppInfoGet";

            if (string.IsNullOrEmpty(cachedSecret) ||
                DateTime.UtcNow.Subtract(lastFetch).TotalMinutes >= TtlMinutes)
            {
                // Clearing Accept means the secret request goes without the JSON Accept header
                // that other methods add; an Authorization header set by an earlier call is still
                // sent.
                httpClientInstance.DefaultRequestHeaders.Accept.Clear();
                httpClientInstance.DefaultRequestHeaders.ConnectionClose = true;

                using var response = await httpClientInstance.GetAsync(secretUri).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();

                var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // An empty reply returns without updating the cache, so the next call fetches
                // again.
                if (string.IsNullOrEmpty(content))
                    return string.Empty;

                cachedSecret = content.Trim();
                lastFetch = DateTime.UtcNow;
            }

            var scopes = new[] { teeke };

            // A new client application is built on each call, using whatever secret is cached at
            // that moment.
            var app = ConfidentialClientApplicationBuilder.Create(clientId)
                .WithClientSecret(Encoding.UTF8.GetString(Convert.FromBase64String(cachedSecret)))
                .WithAuthority("https://login.microsoftonline.com/" + tenantId, true)
                .Build();

            var result = await app.AcquireTokenForClient(scopes)
                .ExecuteAsync()
                .ConfigureAwait(false);

            return result.AccessToken;
        }
        catch (MsalException ex)
        {
            await DialogHelper.ShowMessage(
                "Token acquisition failed: " + ex.Message,
                "MSAL Error");
            return string.Empty;
        }
        catch
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Waits one minute, then asks the Regenerate endpoint for a fresh license for the stored lx
    /// value. A positive status replaces lx and pkx, leaving gx untouched. The shared status
    /// message shows progress while it runs.
    /// </summary>
    public async Task<bool> Regenerate()
    {
        // This delay runs before anything else, including the token request.
        await Task.Delay(60000);
        NotificationService.Status.Message = "Regenerating license...";
        
        var accessToken = await GetAccessTokenAsync();
        if (string.IsNullOrEmpty(accessToken))
            return Checks = false;
        
        try
        {
            httpClientInstance.DefaultRequestHeaders.Accept.Clear();
            httpClientInstance.DefaultRequestHeaders.ConnectionClose = true;
            httpClientInstance.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            httpClientInstance.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            var url = ApiConfig.BaseUrl + "/Regenerate?myStream=" + Rwr.RrV("lx");

            using var response = await httpClientInstance.GetAsync(url, HttpCompletionOption.ResponseContentRead);
            response.EnsureSuccessStatusCode();

            var getResponse = JsonConvert.DeserializeObject<List<string>>(await response.Content.ReadAsStringAsync());

            // A status of zero or less, or a null reply, leaves the stored license unchanged and
            // sets Checks false.
            if (getResponse is not null && int.Parse(getResponse.Last()) > 0)
            {
                Rwr.WrV(new Dictionary<string, string>
                {
                    ["lx"] = getResponse[0],
                    ["pkx"] = getResponse[1]
                });
                Checks = true;
            }
            else
            {
                Checks = false;
            }
        }
        catch (HttpRequestException ex)
        {
            await DialogHelper.ShowMessage(
                "Something went wrong. Error: " + ex.Message,
                "Check error. System Exception!");
        }

        NotificationService.Status.Message = "Ready";
        return Checks;
    }
    
    /// <summary>
    /// Parses text written in the round-trip "o" format, the format used when dx is stored, and
    /// returns it in UTC; null, empty or malformed text gives the fallback, or DateTime.MinValue
    /// when none is passed.
    /// </summary>
    private static DateTime GetParsedDate(string dateText, DateTime? fallback = null)
    {
        return DateTime.TryParseExact(
                   dateText,
                   "o",
                   CultureInfo.InvariantCulture,
                   DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
                   out var result
               )
            ? result
            : fallback ?? DateTime.MinValue;
    }

    [RelayCommand]
    private async Task CancelBtnClick()
    {
        if (Checks)
        {
            HostWindow?.Close();
        }
        else
        {
            StartTimer();
        }
    }

    /// <summary>
    /// Returns true when closing may proceed; otherwise it starts the shutdown timer and returns
    /// false.
    /// </summary>
    public bool CanClose()
    {
        if (Checks)
            return true;

        StartTimer();
        return false;
    }

    /// <summary>
    /// Escape follows the same rule as the cancel command; other keys are ignored.
    /// </summary>
    public void ESCCloseKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            if (Checks)
            {
                HostWindow?.Close();
            }
            else
            {
                StartTimer();
            }
        }
    }

    /// <summary>
    /// Stops the timer first so shutdown is requested once; shutdown happens only under a
    /// controlled application lifetime, and otherwise the tick does nothing more.
    /// </summary>
    private void Timer_Tick(object? _, EventArgs __)
    {
        StopTimer();
        if (Application.Current?.ApplicationLifetime is IControlledApplicationLifetime lifetime)
        {
            lifetime.Shutdown();
        }
    }

    public void StartTimer()
    {
        _timer.Start();
    }

    public void StopTimer()
    {
        _timer.Stop();
    }
}
