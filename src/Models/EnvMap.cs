/*
 * Holds background and environment settings as observable properties; the toolkit's source
 * generator implements each partial property so that setting it raises change notifications for
 * bound views.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AldeZa.Models;

public partial class EnvMap : ObservableObject {

    [ObservableProperty]
    public partial int SceneUseBckg { get; set; } = 0;

    [ObservableProperty]
    public partial Color SceneLoadBckgColor { get; set; } = Color.Parse("#FFFFFF");

    [ObservableProperty]
    public partial string SceneImgBckgPath { get; set; } = string.Empty;

    /// <summary>
    /// The float literal 1f widens to the double 1.0.
    /// </summary>
    [ObservableProperty]
    public partial double BckgIntensity { get; set; } = 1f;

    [ObservableProperty]
    public partial double BckgBlurriness { get; set; } = 0.01;

    /// <summary>
    /// The three rotation values start at 0.
    /// </summary>
    [ObservableProperty]
    public partial double EnvRotX { get; set; }

    [ObservableProperty]
    public partial double EnvRotY { get; set; }

    [ObservableProperty]
    public partial double EnvRotZ { get; set; }
}
