/*
 * Scene override-material settings, each a private field that the toolkit's generator exposes as a
 * public property raising change notifications.
 */
namespace AldeZa.Models;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
public partial class OverrideMaterialConfig : ObservableObject
{
    [ObservableProperty]
    private int sceneUseOverrideMtlType;

    [ObservableProperty]
    private bool sceneUseOverrideMtl;

    /// <summary>
    /// Both colors start as opaque white, parsed from a hex string when the object is built.
    /// </summary>
    [ObservableProperty]
    private Color sceneOverrideMtlColor = Color.Parse("#FFFFFF");

    [ObservableProperty]
    private double sceneOverrideMtlMetalness = 0.5;

    [ObservableProperty]
    private double sceneOverrideMtlRoughness = 0.75;

    [ObservableProperty]
    private Color sceneOverrideMtlSpecular = Color.Parse("#FFFFFF");

    [ObservableProperty]
    private double sceneOverrideMtlShininess = 30.0;
}
