/*
 * Holds FTP connection settings and iframe HTML and CSS text; the toolkit generates public
 * properties that raise change notifications when each value is set.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace AldeZa.Models;

public partial class MyFtpConfig : ObservableObject
{
    [ObservableProperty] private string ftpHost = string.Empty;
    /// <summary>
    /// Unlike the string fields, the port starts at zero until it is assigned.
    /// </summary>
    [ObservableProperty] private int ftpPort;
    [ObservableProperty] private string ftpUserName = string.Empty;
    [ObservableProperty] private string ftpUserPassword = string.Empty;
    [ObservableProperty] private string ftpRemoteFolder = string.Empty;

    [ObservableProperty] private string iFrameHtml = string.Empty;
    [ObservableProperty] private string iFrameCss = string.Empty;
}
