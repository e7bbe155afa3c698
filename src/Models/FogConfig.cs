using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AldeZa.Models;

public partial class FogConfig : ObservableObject
{
    /// <summary>"NoFog", "Linear" or "Exp2".</summary>
    [ObservableProperty] private string fogMode = "NoFog";
    [ObservableProperty] private Color sceneFogColor = Color.Parse("#FFFFFF");
    /// <summary>
    /// Nothing keeps SceneMinFog below SceneMaxFog. The defaults are 1 and 100.
    /// </summary>
    [ObservableProperty] private double sceneMinFog = 1;
    [ObservableProperty] private double sceneMaxFog = 100;
    [ObservableProperty] private double sceneFogExp2Density = 0.02;
}
