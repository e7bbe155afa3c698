/*
 * Holds application-wide settings as an observable object: each [ObservableProperty] field gets a
 * generated public property that raises change notifications, so bindings and listeners see
 * updates. The nested configuration objects start as new instances rather than null.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace AldeZa.Models;

public partial class AppSettings : ObservableObject
{
    /// <summary>
    /// A plain auto-property, so assigning a new collection raises no PropertyChanged; only adding
    /// or removing items notifies, through CollectionChanged.
    /// </summary>
    public ObservableCollection<string> RecentFiles { get; set; } = [];

    [ObservableProperty]
    private bool _isNodeInstalled;

    [ObservableProperty]
    private int _FrRun;

    [ObservableProperty]
    private MyFtpConfig _FtpConfig = new();
    [ObservableProperty]
    private RestData _RestData = new();

    [ObservableProperty]
    private int _Dx = 30;

    [ObservableProperty]
    private int _Cx = 30;

    [ObservableProperty]
    private string? _AppId = "<client-app-id>";

    [ObservableProperty]
    private string? _EasyApp = "https://api.service.example";

    [ObservableProperty]
    private string? _EasyScope = "api://<api-app-id>/.default";

    [ObservableProperty]
    private string? _MyeasyappId = "<api-app-id>";


    [ObservableProperty]
    private string _UserName = string.Empty;

    [ObservableProperty]
    private string _UserEmail = string.Empty;

    [ObservableProperty]
    private Guid _GuId;

    [ObservableProperty]
    private UserSettings _UserSettings = new();
}
